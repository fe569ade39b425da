/*
 * Spreads a fire through a building one window at a time. Init copies the windows into an unburnt
 * pool and lights one at random. Each window's heat-up callback lights another random window from
 * the pool. When the pool empties, the last window lit is marked isLast, and its burnt callback
 * ends the fire: it stops the sound and asks the Fire manager to process rewards. CFW and NBW
 * expose the current window and the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireBuilding : MonoBehaviour
{
    // Public attributes.
    public List<FireWindow> windows;

    // Serialize 
    public GameObject       firemanSpawn1;
    public GameObject       firemanSpawn2;
    public GameObject       firemanSpawn3;
    public GameObject       hydrantSpawn;
    
    private FireWindow currentFireWindow;
    private List<FireWindow> nonBurntWindows;
    [HideInInspector] public Fire fireManager;

    public FireWindow CFW
    {
        get
        {
            return currentFireWindow;
        }
        set
        {
            currentFireWindow = value;
        }
    }

    public List<FireWindow> NBW
    {
        get
        {
            return nonBurntWindows;
        }
        set
        {
            nonBurntWindows = value;
        }
    }

    public void Init(Fire fireManger)
    {
        if (windows.Count == 0)
        {
            Debug.LogError("[FireBuilding] There are no windows in that building to start a fire");
        }
        // A copy, so removing entries from the pool leaves windows intact for GetBurningWindow and
        // the sound calls.
        nonBurntWindows = new List<FireWindow>(windows);
         
        fireManager = fireManger;
        StartFire();
    }

    /// <summary>
    /// Returns the first window that is burning.
    /// </summary>
    /// <returns>The burning window, or null.</returns>
    public FireWindow GetBurningWindow()
    {
        for (int i = 0; i < windows.Count; ++i)
        {
            if (windows[i].isBurning)
            {
                return windows[i];
            }
        }
        return null;
    }

    private void StartFire()
    {
        // The integer Random.Range excludes its maximum, so the index runs from 0 to Count − 1.
        int index = Random.Range(0, nonBurntWindows.Count);
        currentFireWindow = nonBurntWindows[index];
        currentFireWindow.StartFire(OnWindowHeatUp, OnWindowBurnt);
        nonBurntWindows.RemoveAt(index);

        Sounds.PostEvent("Play_LargeFire", windows[0].gameObject);

        // With 3 windows, the third start empties the pool and marks that window as last, so its
        // heat-up does not start another.
        if (nonBurntWindows.Count == 0)
        {
            currentFireWindow.isLast = true;
        }
    }

    public void OnWindowHeatUp()
    {
        if (!currentFireWindow.isLast)
        {
            StartFire();
        }
    }

    public void OnWindowBurnt(bool isLast)
    {
        // Only the last window's burnt callback ends the building fire.
        if (isLast)
        {
            BuildingBurnt();
        }
    }

    /// <summary>
    /// Building is burnt: stops the fire sound and processes the rewards.
    /// </summary>
    private void BuildingBurnt()
    {
        Sounds.PostEvent("Stop_LargeFire", windows[0].gameObject);

        fireManager.ProcessRewards();
        currentFireWindow = null;
        nonBurntWindows.Clear();
    }
}
