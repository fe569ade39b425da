/*
 * Removes its GameObject once the full game is known to be owned. It checks on Awake, on every
 * enable and after each purchase transaction, each time waiting until the in-app purchase service
 * exists. The static YouBoughtGame flag caches a positive result for all instances, so later
 * checks skip the service query. While enabled, the component subscribes to TransactionCallback,
 * and a polling coroutine does the subscribing or unsubscribing if the service is still null.
 */
using UnityEngine;
using TelteVel;
using TelteVel.Interface;
using System.Collections;

public class HideIfGameIsBought : MonoBehaviour
{
    /// <summary>
    /// Static, so once any instance sees the purchase, every later instance destroys itself without
    /// asking the service again.
    /// </summary>
    public static bool YouBoughtGame = false;

	void Awake () {
        StartCoroutine(WaitForGamingPlatfomInitialize());
	}

    /// <summary>
    /// Both arguments are ignored; any transaction simply reruns the whole ownership check.
    /// </summary>
    void TransactionCallback(string inAppName, bool itsDone)
    {
        StartCoroutine(WaitForGamingPlatfomInitialize());
    }

    void OnEnable()
    {
        StartCoroutine(WaitForGamingPlatfomInitialize());
        if(GamingPlatformManager.InAppPurchases != null)
            GamingPlatformManager.InAppPurchases.TransactionCallback += TransactionCallback;
        else
            StartCoroutine(TryToAddCallbackLater());
    }

    IEnumerator TryToAddCallbackLater()
    {
        while(GamingPlatformManager.InAppPurchases == null)
            yield return 0; 
        // Removing the handler before adding it keeps it from being registered twice on the event.
        GamingPlatformManager.InAppPurchases.TransactionCallback -= TransactionCallback;
        GamingPlatformManager.InAppPurchases.TransactionCallback += TransactionCallback;
    }

    IEnumerator TryToRemoveCallbackLater()
    {
        while (GamingPlatformManager.InAppPurchases == null)
            yield return 0;
        GamingPlatformManager.InAppPurchases.TransactionCallback -= TransactionCallback;
    }
    
    void OnDisable()
    {
        // Stopping coroutines first cancels a pending deferred subscribe, so it cannot attach the
        // handler after the component is disabled.
        StopAllCoroutines();
        if (GamingPlatformManager.InAppPurchases != null)
            GamingPlatformManager.InAppPurchases.TransactionCallback -= TransactionCallback;
        else
            StartCoroutine(TryToRemoveCallbackLater());
    }

    IEnumerator WaitForGamingPlatfomInitialize()
    {
        while(GamingPlatformManager.InAppPurchases == null)
            yield return new WaitForSeconds(0.1f);
        if (YouBoughtGame)
        {
            Debug.Log("[HideIfGameIsBought]WaitForGamingPlatfomInitialize() You bought this game.");
            Destroy(gameObject);
            yield break;
        }
        if(GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame"))
        {
            Debug.Log("[HideIfGameIsBought]WaitForGamingPlatfomInitialize() You bought this game.");
            YouBoughtGame = true;
            Destroy(gameObject);
            yield break;
        }
        Debug.Log("[HideIfGameIsBought]WaitForGamingPlatfomInitialize() You don't bought this game.");
    }

}
