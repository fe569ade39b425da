/*
 * Drives an overlay with pulsing red and blue lights, localized uppercase text and a
 * tap-to-continue prompt. OnEnable refills the text each time the object is shown.
 * ShowTapToContinue fades the prompt in, and Hide fades everything out and then deactivates the
 * object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;

public class DemoCanvasController : MonoBehaviour {
    public Image Blocker;
    public Image RedLight;
    public Image BlueLight;

    public float Speed=5;
	public TextMeshProUGUI textContainer;
	public TextMeshProUGUI tapToContinue;

	void Awake(){
		// The prompt starts fully transparent until ShowTapToContinue fades it in.
		tapToContinue.color = new Color(tapToContinue.color.r, tapToContinue.color.g, tapToContinue.color.b, 0);
	}

	void OnEnable(){
		string s = string.Empty;
		s = AutoLocalize.RemoveConstantSizesFromString(Strings.GetCodeString("DEMO_TEXT_1") + "\n").ToUpper();
		s += "<color=yellow>"+AutoLocalize.RemoveConstantSizesFromString(Strings.GetCodeString("DEMO_TEXT_2")).ToUpper()+"</color>";
		textContainer.text = s;
		tapToContinue.text = AutoLocalize.RemoveConstantSizesFromString(Strings.GetCodeString("TAPTOCONTINUE_BTN_NEW")).ToUpper();
		// Text tagged for the ja, ko or cn fonts caps the maximum auto-size of both fields at 56.
		if (tapToContinue.text.Contains ("<font=ja>") || tapToContinue.text.Contains ("<font=ko>") || tapToContinue.text.Contains ("<font=cn>")) {
			textContainer.fontSizeMax = 56;
			tapToContinue.fontSizeMax = 56;
		}
	}

	// Update is called once per frame
	void Update () {
	   // Based on frame count, not time: with Speed 5 the sine repeats every 72 frames. The two
	   // lights stay complementary, one at alpha a and the other at 1 - a.
	   float alpha = (Mathf.Sin(Mathf.Deg2Rad*Time.frameCount*Speed)+1)/2;

        RedLight.color = new Color(RedLight.color.r, RedLight.color.g, RedLight.color.b, Mathf.Clamp01(alpha));
        BlueLight.color = new Color(BlueLight.color.r, BlueLight.color.g, BlueLight.color.b, 1-Mathf.Clamp01(alpha));


    }

    public void ShowTapToContinue(){
		StartCoroutine (TapToContinueCoroutine ());
    }

	public void Hide() {
		StartCoroutine (HideCoroutine ());
	}

	IEnumerator HideCoroutine() {
		float alpha = 1;

		// Alpha falls by 2 per second, so the fade takes about half a second. Update also writes
		// the light alphas, but this coroutine resumes after Update, so its value is the one
		// shown.
		while (alpha >= 0) {
			Blocker.color = new Color(Blocker.color.r, Blocker.color.g, Blocker.color.b, Mathf.Clamp01(alpha));
			RedLight.color = new Color(RedLight.color.r, RedLight.color.g, RedLight.color.b, Mathf.Clamp01(alpha));
			BlueLight.color = new Color(BlueLight.color.r, BlueLight.color.g, BlueLight.color.b, Mathf.Clamp01(alpha));
			textContainer.color = new Color(textContainer.color.r, textContainer.color.g, textContainer.color.b, Mathf.Clamp01(alpha));
			tapToContinue.color = new Color(tapToContinue.color.r, tapToContinue.color.g, tapToContinue.color.b, Mathf.Clamp01(alpha));

			alpha -= Time.deltaTime * 2;
			yield return null;
		}

		gameObject.SetActive (false);
	}

	IEnumerator TapToContinueCoroutine() {
		float alpha = 0;

		while (alpha <= 1) {
			tapToContinue.color = new Color(tapToContinue.color.r, tapToContinue.color.g, tapToContinue.color.b, Mathf.Clamp01(alpha));

			alpha += Time.deltaTime * 2;
			yield return null;
		}

		// The loop exits once alpha passes 1, and its last write was at or below 1, so this sets
		// full opacity.
		tapToContinue.color = new Color(tapToContinue.color.r, tapToContinue.color.g, tapToContinue.color.b, 1);
	}
}
