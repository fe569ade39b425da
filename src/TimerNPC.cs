/*
 * Shows and runs an on-screen countdown for a story event. Run works out an end time in HHMM game
 * time, spawns a pooled timer label and starts Wait. Each frame Wait redraws the label and checks
 * the event's leave conditions before the deadline. Meeting them goes to Exit with rewards;
 * reaching the time goes to Timeout with penalties, which shows ":00" for one second and then
 * moves to None. Both paths end in Timeout_Exit, which despawns the label, removes this timer from
 * the save lists and destroys the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31.StateKitLite;
using PathologicalGames;
using TMPro;


public enum TimerNPCStates {
    None,
    Wait,
    Exit,
    Timeout
}

public class TimerNPC : StateKitLite<TimerNPCStates> {
    public Story.Event attachedEvent;
    public int time;

    private float closeTime;
    private string description;

    private Transform display;
    private RectTransform dispRT;
    private TextMeshProUGUI text;

    /// <summary>
    /// A timeR of -1 means work out the end from aux[0] and cap it at 1755; any other value, such
    /// as a saved one, is used as is.
    /// </summary>
    public void Run(int timeR) {
        initialState = TimerNPCStates.None;

        int timeInMinute = Game.CurrentGameTime() + Game.CorrectMilitaryTime(attachedEvent.aux[0]);
        int endTime = Game.CorrectMilitaryTime(timeInMinute);
        time = timeR == -1 ? Mathf.Min(endTime, 1755) : timeR;

        // Uses the event's first conversation line in red as the label prefix, or nothing when the
        // event has no conversations.
        description = attachedEvent.conversations == null ? string.Empty : "<color=\"red\">" + Game.Instance.conversations.GetLine(attachedEvent.conversations[0]) + "</color>";
        display = PathologicalGames.PoolManager.Pools["Timers"].Spawn("StoryTimer");
        text = display.GetComponentInChildren<TextMeshProUGUI>();
        dispRT = display.GetComponent<RectTransform>();
        UpdateAndPlace();

        currentState = TimerNPCStates.Wait;
        Debug.Log("[Timer NPC] " + text.text);
        swapNoteBookLower();
    }

    /// <summary>
    /// Moves the sibling named "Notebook" to the end of the child list by reparenting it to the
    /// same parent, so the UI draws it over the new timer. Its offsets are saved and restored
    /// around the move. The loop skips the last child.
    /// </summary>
    void swapNoteBookLower()
    {
        int len = display.parent.childCount - 1;

        for (int i = 0; i < len;i++)
        {
            if (display.parent.GetChild(i).name == "Notebook")
            {
                Transform notebook = display.parent.GetChild(i);
                Vector2 min = notebook.GetComponent<RectTransform>().offsetMin;
                Vector2 max = notebook.GetComponent<RectTransform>().offsetMax;


                Transform parent = display.parent.GetChild(i).parent;
                notebook.SetParent(null);
                notebook.SetParent(parent);

                RectTransform rt = notebook.GetComponent<RectTransform>();
                rt.offsetMin = min;
                rt.offsetMax = max;
                break;
            }
        }
    }

    /// <summary>
    /// Converts both HHMM times to minutes and prints the difference. E.g. now 1430 and end 1515
    /// gives 870 and 915, d 45, m 0, printed as " :45". A d of 97 gives " 1:35", because the right
    /// part is rounded down to a multiple of 5.
    /// </summary>
    private void UpdateAndPlace() {
        int t = Game.CurrentGameTime();
        t = t / 100 * 60 + t % 100;
        int s = time / 100 * 60 + time % 100;
        int d = s - t;
        int m = d / 60;
        int sec = (d % 60)/5*5;
        if (m==0) {
            text.text = description + string.Format(" :{0:00}", sec);
        } else {
            text.text = description + string.Format(" {0}:{1:00}", m,sec);
        }
        // Blink text from white to red
        text.color = Color.Lerp(Color.white, Color.red, (Mathf.Cos(3f * Time.time % (2 * Mathf.PI)) + 1) * 0.5f);
        // Each label's position follows its index in the Timers pool, 20 units apart starting at
        // -80, so several timers stack.
        List<Transform> timerPool = new List<Transform>(PathologicalGames.PoolManager.Pools["Timers"]);
        int index = timerPool.IndexOf(display);
        dispRT.anchoredPosition = new Vector2(0, -80 + index * 20);
    }

    private void Wait_Tick() {
        UpdateAndPlace();

        // Leave conditions are checked before the deadline, so if both hold on the same tick the
        // timer counts as left early.
        if (Globals.CheckConditions(attachedEvent.conditionsLeave)) {
            currentState = TimerNPCStates.Exit;
        } else if (Game.CurrentGameTime() >= time) {
            currentState = TimerNPCStates.Timeout;
        }
    }

    private void Exit_Enter() {
        Debug.Log("[Timer NPC] Timer exited before timeout");
        Globals.SetDailyFlag(attachedEvent.name);
        Globals.Rewards(attachedEvent.rewards);
        // Exit does not go through the Timeout state, so the cleanup is called directly here.
        Timeout_Exit();
    }

    private void Timeout_Enter() {
        UpdateAndPlace();
        Debug.Log("[Timer NPC] Time out");
        Globals.SetDailyFlag(attachedEvent.name);
        Globals.Penalties(attachedEvent.penalties);
        closeTime = Time.time;
    }

    /// <summary>
    /// Keeps ":00" on screen for one second; moving to None then runs Timeout_Exit.
    /// </summary>
    private void Timeout_Tick() {
        text.text = description + " :00";
        if (Time.time - closeTime > 1.0f) {
            currentState = TimerNPCStates.None;
        }
    }

    private void Timeout_Exit() {
        PathologicalGames.PoolManager.Pools["Timers"].Despawn(display);
        if (InGameSaveManager.timerEvents.Contains(attachedEvent)) {
            InGameSaveManager.timerEvents.Remove(attachedEvent);
        }
        if (InGameSaveManager.timerNPCs.Contains(this)) {
            InGameSaveManager.timerNPCs.Remove(this);
        }
        Destroy(gameObject);
    }
}
