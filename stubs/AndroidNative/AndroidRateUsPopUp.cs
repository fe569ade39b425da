// Stand-in for Stan's Assets AndroidRateUsPopUp: the dialog stays open until the player answers it (Answer).
using System;
using UnityEngine;

public enum AndroidDialogResult
{
	RATED,
	REMIND,
	DECLINED,
}

public class AndroidRateUsPopUp : MonoBehaviour
{
	public event Action<AndroidDialogResult> ActionComplete;

	public static AndroidRateUsPopUp Create(string title, string message, string url, string yes, string later, string no)
	{
		AndroidRateUsPopUp popUp = new GameObject("AndroidRateUsPopUp").AddComponent<AndroidRateUsPopUp>();
		Debug.Log("[Rate Us] " + title + ": " + message + " (" + url + ") [" + yes + " | " + later + " | " + no + "]");
		return popUp;
	}

	// What the dialog's buttons do: result is RATED, REMIND or DECLINED.
	public void Answer(string result)
	{
		AndroidDialogResult answer = (AndroidDialogResult)Enum.Parse(typeof(AndroidDialogResult), result, true);
		Debug.Log("[Rate Us] Answer: " + answer);
		if (ActionComplete != null)
		{
			ActionComplete(answer);
		}
		Destroy(gameObject);
	}
}
