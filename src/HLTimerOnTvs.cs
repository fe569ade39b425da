/*
 * Off tvOS and Android TV the component destroys itself. Otherwise, each frame it copies the
 * static highlightTimer flag onto the Animator: Pressed when the flag is set, Normal when it is
 * not. It leaves the Animator alone while the emulator cursor is hidden.
 */
using UnityEngine;

public class HLTimerOnTvs : MonoBehaviour
{
	public static bool highlightTimer;

	private Animator watchAnimator;

	private void Start()
	{
		if (!Game.isTvOS && !Game.IsAndroidTV)
		{
			Object.Destroy(this);
		}
		watchAnimator = GetComponent<Animator>();
	}

	private void Update()
	{
		if (!MouseEmulatorScript.hideEmulatorCursor)
		{
			if (highlightTimer)
			{
				watchAnimator.SetBool("Pressed", true);
				watchAnimator.SetBool("Normal", false);
				watchAnimator.SetBool("Highlighted", false);
				watchAnimator.SetBool("Disabled", false);
			}
			else
			{
				watchAnimator.SetBool("Pressed", false);
				watchAnimator.SetBool("Normal", true);
				watchAnimator.SetBool("Highlighted", false);
				watchAnimator.SetBool("Disabled", false);
			}
		}
	}
}
