/*
 * StateKitLite state machine for the intro. It fades in a disclaimer and holds it for a
 * length-based time. It then fades out and plays the intro clip on a RawImage with a timed speech
 * bubble. When the clip reaches its end, a spinning newspaper shows for 25 seconds before the game
 * switches to Briefing. Setting currentState runs the state's _Enter, _Tick and _Exit methods.
 * EndScene lets the player skip.
 */
using System;
using System.Collections;
using DG.Tweening;
using Prime31.StateKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.Video;

public class Intro : StateKitLite<IntroStates>
{
	public RawImage playerImage;

	public VideoClip introVideo;

	public GameObject bubble;

	public TextMeshProUGUI bubbleText;

	public Transform newspaper;

	public TextMeshProUGUI disclaimer;

	private ScreenFader fader;

	private VideoPlayer videoPlayer;

	protected override void Awake()
	{
		base.Awake();
		// Starting in None means no state method runs until Start sets Initialize.
		this.initialState = IntroStates.None;
		this.fader = Game.Instance.screenFader;
		this.bubble.SetActive(false);
		this.newspaper.gameObject.SetActive(false);
		this.disclaimer.gameObject.SetActive(false);
		this.videoPlayer = base.GetComponent<VideoPlayer>();
	}

	private void Start()
	{
		this.fader.Black();
		this.currentState = IntroStates.Initialize;
	}

	private void Initialize_Enter()
	{
		this.fader.Clear();
		this.currentState = IntroStates.WaitForFadeIn;
	}

	private void WaitForFadeIn_Enter()
	{
		this.fader.FadeIn();
		this.disclaimer.gameObject.SetActive(true);
	}

	private void WaitForFadeIn_Tick()
	{
		if (this.fader.IsClear())
		{
			this.currentState = IntroStates.ShowDisclaimer;
		}
	}

	private void ShowDisclaimer_Enter()
	{
		// The disclaimer stays for 80% of the time Game.TextVisibleTime gives for its character
		// count, so 10 s becomes 8 s.
		base.Invoke("FinishDisclaimer", Game.TextVisibleTime(this.disclaimer.text.Length) * 0.8f);
	}

	private void FinishDisclaimer()
	{
		this.currentState = IntroStates.WaitForFadeOut;
	}

	private void WaitForFadeOut_Enter()
	{
		this.fader.FadeOut();
	}

	private void WaitForFadeOut_Tick()
	{
		if (this.fader.IsBlack())
		{
			this.currentState = IntroStates.ShowIntro;
		}
	}

	private void WaitForFadeOut_Exit()
	{
		this.disclaimer.gameObject.SetActive(false);
	}

	private void ShowIntro_Enter()
	{
		this.fader.Clear();
		base.StartCoroutine(this.PlayMovie());
	}

	private IEnumerator PlayMovie()
	{
		this.videoPlayer.playOnAwake = false;
		this.videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
		this.videoPlayer.source = VideoSource.VideoClip;
		this.videoPlayer.clip = this.introVideo;
		this.videoPlayer.Prepare();
		// Waits frame by frame until preparation ends, since the clip's texture is available only
		// then.
		while (!this.videoPlayer.isPrepared)
		{
			yield return null;
		}
		this.playerImage.texture = this.videoPlayer.texture;
		// loopPointReached fires when the clip ends. Because isLooping is set, the video restarts
		// while MovieEnd moves on to the newspaper.
		this.videoPlayer.loopPointReached += new VideoPlayer.EventHandler(this.MovieEnd);
		AkSoundEngine.PostEvent("Play_Intro", base.gameObject);
		this.bubbleText.text = Strings.GetCodeString("M_INTRO_TEXT");
		// The bubble appears 12.4 s after this point and hides 3.2 s later.
		base.Invoke("ShowBubble", 12.4f);
		this.videoPlayer.Play();
		this.videoPlayer.isLooping = true;
		this.playerImage.color = Color.white;
		UnityEngine.Debug.LogFormat("[Intro] Starting movie playback: {0} ({1:0.0#}s)", new object[]
		{
			this.introVideo.name,
			this.introVideo.length
		});
		// Waits one clip length plus 0.1 s from the start of playback before tinting the image
		// black.
		yield return new WaitForSeconds((float)this.introVideo.length + 0.1f);
		this.playerImage.color = Color.black;
		UnityEngine.Debug.Log("[Intro] Movie playback finished");
		yield break;
	}

	private void MovieEnd(VideoPlayer player)
	{
		this.currentState = IntroStates.ShowNewspaper;
	}

	private void ShowBubble()
	{
		this.bubble.SetActive(true);
		base.Invoke("HideBubble", 3.2f);
	}

	private void HideBubble()
	{
		this.bubble.SetActive(false);
	}

	private void ShowNewspaper_Enter()
	{
		this.newspaper.gameObject.SetActive(true);
		this.newspaper.localScale = new Vector3(0.03f, 0.03f, 1f);
		// Grows from 0.03 to 3 scale while turning 720° in 0.5 s. FastBeyond360 makes DOTween spin
		// the full two turns rather than take the shortest path. The video image fades out over 1
		// s.
		this.newspaper.DOScale(new Vector3(3f, 3f, 1f), 0.5f);
		this.newspaper.DORotate(new Vector3(0f, 0f, 720f), 0.5f, RotateMode.FastBeyond360);
		this.playerImage.DOFade(0f, 1f);
		// Finishes on its own after 25 s unless EndScene cancels this first.
		base.Invoke("NewspaperEnd", 25f);
		Sounds.PostEvent("Play_Newspaper", base.gameObject);
	}

	private void NewspaperEnd()
	{
		Analytics.CustomEvent("Intro Finished");
		Sounds.PostEvent("Stop_Newspaper", base.gameObject);
		this.FinishScene();
	}

	public void EndScene()
	{
		// A skip during the disclaimer cancels FinishDisclaimer and jumps straight to the video. A
		// skip at any other point unhooks and stops the video, cancels pending bubble or newspaper
		// invokes, and finishes.
		if (this.currentState == IntroStates.ShowDisclaimer)
		{
			base.CancelInvoke();
			this.disclaimer.gameObject.SetActive(false);
			this.currentState = IntroStates.ShowIntro;
		}
		else
		{
			this.videoPlayer.loopPointReached -= new VideoPlayer.EventHandler(this.MovieEnd);
			this.videoPlayer.Stop();
			base.CancelInvoke();
			Analytics.CustomEvent("Intro Skipped");
			this.FinishScene();
		}
	}

	private void FinishScene()
	{
		Sounds.PostEvent("Stop_Intro", base.gameObject);
		this.currentState = IntroStates.Finish;
	}

	private void FinalFadeOut_Enter()
	{
		this.fader.FadeOut();
	}

	private void FinalFadeOut_Tick()
	{
		if (this.fader.IsBlack())
		{
			this.currentState = IntroStates.Finish;
		}
	}

	/// <summary>
	/// Hands control to the Briefing game state and parks the machine in None so nothing else
	/// ticks.
	/// </summary>
	private void Finish_Enter()
	{
		Game.Instance.CurrentState = GameState.Briefing;
		this.currentState = IntroStates.None;
	}
}
