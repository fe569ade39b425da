/*
 * Holds the references for recording and livestream controls (buttons, counter and panels) and two
 * static switches that show or hide the shared replay kit object in Menus. The static setters
 * reach through Menus.Instance.replayKit, so they need that object to exist. OnDestroy calls
 * Discard.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class Replay : MonoBehaviour
{
    //OnEnable and OnDestroy happen when scene starts or is reloaded!
    //Use replayKitEnabled to make this object enabled when appropriate!
    [Header("dla ios")]
    public GameObject startRecordingButton;
    public GameObject stopRecordingButton;
    public Text recordingCounter;

    public GameObject startLivestreamButton;
    public GameObject stopLivestreamButton;

    public GameObject previewInfo;
    public GameObject livestreamSettings;

    public GameObject cameraOn;
    public GameObject cameraOff;
    public GameObject micOn;
    public GameObject micOff;
    public GameObject ShowPanel;
    public GameObject HidePanel;
  

    /// <summary>
    /// Handles kept for the recording and preview coroutines.
    /// </summary>
    private Coroutine recordingCoroutine;
    private Coroutine previewCoroutine;

    private int recordingTimer;

    [Header("dla stanadlone")]
    public GameObject USpreviewInfo;
    public GameObject USlivestreamSettings;

    private static bool _replayKitEnabled = false;
    /// <summary>
    /// The setter stores the value, then sets the replay kit object's active state to match.
    /// HidePanel is switched on in both branches.
    /// </summary>
    public static bool replayKitEnabled
    {
        get
        {
            return _replayKitEnabled;
        }
        set
        {
            _replayKitEnabled = value;
            if (replayKitEnabled)
            {
                Menus.Instance.replayKit.gameObject.SetActive(replayKitEnabled);
                //default, there are no stream settings available or previews yet
                Menus.Instance.replayKit.GetComponent<Replay>().HidePanel.SetActive(true);

            }
            else
            {
                Menus.Instance.replayKit.gameObject.SetActive(replayKitEnabled);
                Menus.Instance.replayKit.GetComponent<Replay>().HidePanel.SetActive(true);
                

            }
           
        }
    }

    //ONLY FOR ANDROID/IOS WITH BROADCAST SCREEN - this is UI for it
    private static bool _USreplayKitEnabled = true;
    /// <summary>
    /// Starts out true. The setter shows or hides the replay kit object and its livestreamSettings
    /// together.
    /// </summary>
    public static bool USreplayKitEnabled
    {
        get
        {
            return _USreplayKitEnabled;
        }
        set
        {
            _USreplayKitEnabled = value;
            if (USreplayKitEnabled)
            {
                Menus.Instance.replayKit.gameObject.SetActive(USreplayKitEnabled);
               Menus.Instance.replayKit.livestreamSettings.SetActive(true);
            }
            else
            {
                Menus.Instance.replayKit.gameObject.SetActive(USreplayKitEnabled);
                Menus.Instance.replayKit.livestreamSettings.SetActive(false);
            }

        }
    }


    void OnEnable()
    {
        if (CheckSupport())
        {
        }

        
    }



    //stopping preview when replay exits
    void OnDestroy()
    {
        Discard();
    }

    public void Discard()
    {

    }

    /// <summary>
    /// Returns false, so the branch in OnEnable is never entered.
    /// </summary>
    private bool CheckSupport()
    {
        return false;

    }

    //recording API

    public void StartRecording()
    {
       

    }



    /// <summary>
    /// Yields one frame and then ends.
    /// </summary>
    private IEnumerator Recording(int timer)
    {
       

        yield return null;
    }

    private IEnumerator Preview()
    {
       

        yield return null;
    }

    public void StopRecording()
    {
        

    }

    //livestream API

    public void StartLivestream()
    {
        

    }

    public void StopLivestream()
    {
        

    }

    public void ToggleMicrophone()
    {
       
    }

    public void ToggleCamera()
    {
    }

    public void ShowButtons()
    {
    }
    public void HideButtons()
    {
    }
}
