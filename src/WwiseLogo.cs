/*
 * Shows the logo only while Globals.WwiseShown is still false. It sets the flag, then fades the
 * image out over one second after five.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WwiseLogo : MonoBehaviour
{
	public Image image;

	void Start () 
	{
		if (Globals.WwiseShown)
		{
			gameObject.SetActive (false);
		}
		else
		{
			Globals.WwiseShown = true;
			Invoke ("Hide", 5.0f);
		}
	}

	void Hide ()
	{
		Debug.Log ("[Wwise Logo] Hiding logo");

		image.DOFade (0.0f, 1.0f);
	}
}
