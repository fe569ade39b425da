/*
 * Shows at most one handcuff sprite: SetState switches both off, then turns on green or red, and
 * Hidden leaves both off.
 */
using UnityEngine;

public class HandcuffsIcon : MonoBehaviour
{
	public enum HandcuffsType
	{
		Hidden,
		Green,
		Red
	}

	public GameObject handcuffsRed;

	public GameObject handcuffsGreen;

	public void SetState(HandcuffsIcon.HandcuffsType state)
	{
		this.handcuffsGreen.SetActive(false);
		this.handcuffsRed.SetActive(false);
		if (state == HandcuffsIcon.HandcuffsType.Green)
		{
			this.handcuffsGreen.SetActive(true);
		}
		else if (state == HandcuffsIcon.HandcuffsType.Red)
		{
			this.handcuffsRed.SetActive(true);
		}
	}
}
