using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TelteVel;
using TelteVel.Interface;

public class PayWall : MonoBehaviour
{
    private static PayWall instance;
    private bool shouldBeShowed = false;

    public List<Image> images;
    public List<TextMeshProUGUI> texts;
    public GameObject backtomenubtn;
    public static PayWall Instance
    {
        get { return instance; }
        set { instance = value; }
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    private void Awake()
    {
    }

    private IEnumerator WaitForGamingPlatformManagerInitialization()
    {
        yield return null;
    }

    private void PayWallTransactionCallBack(string inAppName, bool transactionSuccesfull)
    {
    }

    public void ShowPayWall()
    {
            
    }

    private void HidePayWall()
    {
    }

    private void OnDestroy()
    {
    } 

  
    public void BackToMenuBtnHandler()
    {
        HidePayWall();
        Game.Instance.CurrentState = GameState.MainMenu;
    }

    public void StartShowCoroutine(Action<string, bool> callback)
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        // The callback is added on every call and this class never removes it, so repeated shows
        // stack handlers.
        TelteVel.GamingPlatformManager.InAppPurchases.TransactionCallback += callback;

        StartCoroutine(ShowCoroutine());
    }

    private IEnumerator ShowCoroutine()
    {
        float alpha = 0f;
        // Alpha grows by frame time, so the fade-in lasts about one second; the clamp ends the
        // loop right after alpha reaches 1, though the last frame drawn is below 1.
        while (alpha < 1f)
        {
            foreach (Image image in images)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
            }

            foreach (TextMeshProUGUI text in texts)
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
            }

            alpha += Time.deltaTime;
            alpha = Mathf.Clamp01(alpha);

            yield return null;
        }
    }

    public void StartHideCoroutine(Action callback)
    {
        StartCoroutine(HideCoroutine(callback));
    }

    private IEnumerator HideCoroutine(Action callback)
    {
        float alpha = 1f;
        // Fade-out mirrors the fade-in; the callback runs only after alpha reaches 0, and the last
        // frame drawn sits just above 0.
        while (alpha > 0f)
        {
            foreach (Image image in images)
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
            }

            foreach (TextMeshProUGUI text in texts)
            {
                text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
            }

            alpha -= Time.deltaTime;
            alpha = Mathf.Clamp01(alpha);

            yield return null;
        }

        callback?.Invoke();
    }
}
