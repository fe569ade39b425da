/*
 * Switches the meter's animator between its Expired and Valid states as the linked slot's paid
 * time reaches or leaves zero. It starts in Expired, and expired tracks the last state played, so
 * Play is called only on a change.
 */
using UnityEngine;

public class ParkingMeter : MonoBehaviour
{
	public ParkingSlot slot;

	private Animator animator;

	private bool expired;

	private int expiredState;

	private int validState;

	private void Start()
	{
		animator = GetComponent<Animator>();
		expiredState = Animator.StringToHash("Base Layer.Expired");
		validState = Animator.StringToHash("Base Layer.Valid");
		expired = true;
		animator.Play(expiredState);
	}

	private void Update()
	{
		// Only exactly zero time left counts as expired.
		bool nowExpired = slot.GetTimeLeftToPaidTimerComplete() == 0;
		if (expired != nowExpired)
		{
			if (nowExpired)
			{
				animator.Play(expiredState);
			}
			else
			{
				animator.Play(validState);
			}
			expired = nowExpired;
		}
	}
}
