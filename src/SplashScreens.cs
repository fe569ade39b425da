using System;
using System.Collections;
using Prime31.StateKitLite;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// State machine for the splash videos. Each state's Enter starts a movie coroutine, and each Tick
/// watches for a skip input.
/// </summary>
public class SplashScreens : StateKitLite<SplashStates>
{
    public RawImage playerImage;
    public VideoClip alienwareVideo;
    public VideoClip lanleNoVideo;
    public VideoClip prineFenVideo;

    public Canvas BG;

    private VideoPlayer videoPlayer;
    private ScreenFader fader;

    public static bool Done
    {
        get;
        private set;
    }

    private bool analyticsSent = false;

    protected override void Awake()
    {
        base.Awake();
        initialState = SplashStates.None;
        this.videoPlayer = GetComponent<VideoPlayer>();
    }

    /// <summary>
    /// Blanks the image when the clip ends and unsubscribes, so handlers do not pile up across the
    /// clips.
    /// </summary>
    void EndReached(VideoPlayer vp)
    {
        Debug.Log("[Splash] Movie playback finished");

        playerImage.color = Color.black;
        vp.loopPointReached -= EndReached;
    }

    private IEnumerator PlayMovie(VideoClip clip, string audioEvent, SplashStates nextState)
    {
        videoPlayer.playOnAwake = false;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        videoPlayer.source = VideoSource.VideoClip;
        videoPlayer.clip = clip;
        // Added on every play and removed only in EndReached, so a skipped clip leaves its handler
        // subscribed.
        videoPlayer.loopPointReached += EndReached;
        videoPlayer.Prepare();

        // The texture is not available until preparation finishes, so this waits frame by frame.
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        playerImage.texture = videoPlayer.texture;
        if (!String.IsNullOrEmpty(audioEvent))
        {
            AkSoundEngine.PostEvent(audioEvent, this.gameObject);
        }
        videoPlayer.Play();
        videoPlayer.isLooping = false;
        playerImage.color = Color.white;

        Debug.LogFormat("[Splash] Starting movie playback: {0} ({1:0.0#}s)", clip.name, clip.length);
        while (videoPlayer.isPlaying)
        {
            yield return null;
        }

        videoPlayer.Stop();
        playerImage.color = Color.black;

        // Reached only when playback ends on its own. StopMovie stops this coroutine, so a skip
        // must set the next state itself.
        this.currentState = nextState;
    }

    private void StopMovie()
    {
        videoPlayer.Stop();
        // Stops every coroutine on this component, not just the movie one.
        base.StopAllCoroutines();

        playerImage.color = Color.black;
    }

    private void Start()
    {
        if (Game.Instance.screenFader != null)
        {
            this.fader = Game.Instance.screenFader;
            this.fader.Clear();
        }

        if (GameSettings.SkipSplash)
        {
            currentState = SplashStates.Done;
        }
        else
        {
            // The Alienware state is never entered from here. Playback starts at LanleNo.
            currentState = SplashStates.LanleNo;
        }

        Done = false;
    }

    private void Alienware_Enter()
    {
        this.StartCoroutine(this.PlayMovie(this.alienwareVideo, null, SplashStates.LanleNo));
    }

    private void Alienware_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
        {
            StopMovie();

            // Only the first skip sends the analytics event.
            if (!analyticsSent)
            {
                Analytics.CustomEvent("Splash Skipped");
                analyticsSent = true;
            }

            this.currentState = SplashStates.LanleNo;
        }
    }

    private void LanleNo_Enter()
    {
        Debug.LogError("STOP");
        this.StartCoroutine(this.PlayMovie(this.lanleNoVideo, "Play_dallator", SplashStates.PrineFen));
    }

    private void LanleNo_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
        {
            // Ignores clicks during preparation, before the video is playing, so an early click
            // does not skip.
            if (this.videoPlayer.isPlaying)
            {
                StopMovie();

                // The Wwise sound was posted separately from the video, so it must be stopped by
                // its own event.
                Sounds.PostEvent("Stop_dallator", this.gameObject);

                if (!analyticsSent)
                {
                    Analytics.CustomEvent("Splash Skipped");
                    analyticsSent = true;
                }

                this.currentState = SplashStates.PrineFen;
            }
        }
    }

    private void PrineFen_Enter()
    {
        this.StartCoroutine(this.PlayMovie(this.prineFenVideo, "Play_PrineFen", SplashStates.Done));
    }

    private void PrineFen_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
        {
            if (this.videoPlayer.isPlaying)
            {
                StopMovie();

                Sounds.PostEvent("Stop_PrineFen", this.gameObject);

                if (!analyticsSent)
                {
                    Analytics.CustomEvent("Splash Skipped");
                    analyticsSent = true;
                }

                this.currentState = SplashStates.Done;
            }
        }
    }

    private void PrineFen_Exit()
    {
        // Assumes a fader was found in Start. If screenFader was null, fader is null here.
        fader.Black();
    }

    private void Done_Enter()
    {
        Done = true;
    }
}
