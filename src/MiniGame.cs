/*
 * Base class for timed mini-games. Init sets duration and difficulty and adds a Canvas with
 * sorting order 49 and a raycaster, so the game's UI draws above lower-ordered canvases and can
 * receive clicks. Update then counts time until the limit passes and calls the overridable
 * GameOver once.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MiniGame : MonoBehaviour
{
    public enum ResultType
    {
        TrunkNoMoreMoves,
        TrunkContrabandFound,
        TrunkLegalItemFound,
        TimeIsUp
    }
    
    public bool isStandalone;
    [HideInInspector]
    public bool success;
    [HideInInspector]
    public float duration;
    [HideInInspector]
    public float currentTime;
    [HideInInspector]
    public bool isInitialized;
    [HideInInspector]    
    public int difficulty;
    [HideInInspector]
    public bool isBlocked;

    private Canvas canvas;
    private UnityEngine.UI.GraphicRaycaster raycaster;
    
    
    public virtual void Init(int difficulty=0, float duration=0)
    {
        currentTime = 0;
        
        this.duration = duration;
        this.difficulty = difficulty;
        isInitialized = true;
        canvas = gameObject.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingOrder = 49;
        raycaster = gameObject.AddComponent<GraphicRaycaster>();      
    }
    
    public virtual void GameOver(ResultType type)
    {
       
    }
    
    public virtual void CheckEndGameConditions()
    {
        
    }

    public void Update()
    {
        if(!isInitialized)
            return;
        
        // A duration of 0, the Init default, leaves the timer off, so the game never times out
        // here.
        if (duration == 0)
            return;

        if (currentTime <= duration)
        {
            currentTime += Time.deltaTime;
        }
        else
        {
            // Clearing isInitialized stops further Update ticks, so GameOver(TimeIsUp) fires a
            // single time; with duration 30 it fires on the first frame after currentTime passes
            // 30.
            GameOver(ResultType.TimeIsUp);
            isInitialized = false;
        }
    }
}
