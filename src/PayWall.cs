/*
 * Overlay that pauses the day and fades a purchase prompt in until the full game is bought or the
 * player returns to the menu. On enable it waits for the in-app purchase service to exist and
 * subscribes its transaction handler; on disable it unsubscribes. ShowPayWall sets shouldBeShowed,
 * the flag that lets the handler react and that HidePayWall checks before resuming time, so a wall
 * started through StartShowCoroutine neither pauses the clock nor answers purchases. Both fades
 * step alpha by frame time, so each lasts about one second.
 */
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
    /// <summary>
    /// Set only by ShowPayWall and cleared only by HidePayWall.
    /// </summary>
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
        backtomenubtn.SetActive(true);
        StartCoroutine(WaitForGamingPlatformManagerInitialization());
    }

    private void OnDisable()
    {
        if (GamingPlatformManager.InAppPurchases != null)
            GamingPlatformManager.InAppPurchases.TransactionCallback -= PayWallTransactionCallBack;
    }

    // The wall stays hidden until it is shown; Instance is set first so the level can find it.
    private void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    // The store exists only once the menu has created the platform subsystems.
    private IEnumerator WaitForGamingPlatformManagerInitialization()
    {
        // Polls every 0.1 seconds with no time limit.
        while (GamingPlatformManager.InAppPurchases == null)
            yield return new WaitForSeconds(0.1f);
        // Removing before adding keeps a single subscription when the wall is enabled again.
        GamingPlatformManager.InAppPurchases.TransactionCallback -= PayWallTransactionCallBack;
        GamingPlatformManager.InAppPurchases.TransactionCallback += PayWallTransactionCallBack;
    }

    // Only a wall opened by ShowPayWall answers here; the debriefing handles its own wall.
    private void PayWallTransactionCallBack(string inAppName, bool transactionSuccesfull)
    {
        if (!shouldBeShowed)
            return;
        // A successful transaction hides the wall only if "FullGame" now reports as purchased; any
        // other result leaves it up.
        if (transactionSuccesfull && GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame"))
        {
            Debug.Log("[PayWall] Game bought: " + inAppName);
            HidePayWall();
        }
        else
        {
            Debug.Log("[PayWall] Purchase not done: " + inAppName);
        }
    }

    // The day's clock stops while the wall is up.
    public void ShowPayWall()
    {
        Debug.Log("[PayWall] Show");
        shouldBeShowed = true;
        Game.Instance.PauseTime(true);
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
        StartCoroutine(ShowCoroutine());
    }

    private void HidePayWall()
    {
        Debug.Log("[PayWall] Hide");
        if (shouldBeShowed)
        {
            shouldBeShowed = false;
            Game.Instance.PauseTime(false);
        }
        backtomenubtn.SetActive(false);
        // A coroutine cannot start on an inactive GameObject, so the fade and deactivation happen
        // only while the wall is active.
        if (gameObject.activeInHierarchy)
            StartHideCoroutine(() => gameObject.SetActive(false));
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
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

        // Subscribes the caller's callback without setting shouldBeShowed, so this wall's own
        // handler still ignores the result.
        TelteVel.GamingPlatformManager.InAppPurchases.TransactionCallback += callback;

        StartCoroutine(ShowCoroutine());
    }

    private IEnumerator ShowCoroutine()
    {
        float alpha = 0f;
        while (alpha < 1f)
        {
            foreach (Image image in images)
            {
                // Only alpha changes; each element keeps its own RGB.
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

        // Runs once alpha has stepped down to 0, e.g. deactivating the wall when called from
        // HidePayWall.
        callback?.Invoke();
    }
}
