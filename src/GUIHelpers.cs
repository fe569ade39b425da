/*
 * Shows and hides a message panel (the parent of messageText) and a top text line, and hides both
 * at startup and on every scene load. ShowMessage with a nonzero duration schedules HideMessage by
 * name through Invoke.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GUIHelpers : MonoBehaviour {

    public TextMeshProUGUI messageText;
    public TextMeshProUGUI topText;

    /// <summary>
    /// Without a Game instance the component disables itself, so Start does not run and no
    /// scene-load handler is added.
    /// </summary>
    private void Awake()
    {
        if (Game.Instance == null)
        {
            enabled = false;
            return;
        }
    }

    // Use this for initialization
    void Start () {
        HideAll();
        SceneManager.sceneLoaded += OnSceneLoaded;
	}

    private void HideAll()
    {
        topText.gameObject.SetActive(false);
        messageText.transform.parent.gameObject.SetActive(false);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        HideAll();
    }

    public void ShowMessage(string message, float duration = 0f)
    {
        messageText.text = message;
        messageText.transform.parent.gameObject.SetActive(true);
        // A duration of zero leaves the message up until HideMessage is called.
        if (duration != 0f)
        {
            Invoke("HideMessage", duration);
        }
    }

    public void HideMessage()
    {
        messageText.transform.parent.gameObject.SetActive(false);
    }

    public void ShowTopText(string message)
    {
        topText.text = message;
        topText.gameObject.SetActive(true);
    }

    public void HideTopText()
    {
        topText.gameObject.SetActive(false);
    }

    public static void SetAnchoredPosition(RectTransform rect, Vector2 position) {
        // Turns screen pixels into canvas units; at a scale of 2, the point (400, 300) becomes
        // (200, 150).
        float s = Game.DisplayScale;
        Vector3 d = new Vector3(position.x / s, position.y / s, 0);
        rect.anchoredPosition = d;
    }
}
