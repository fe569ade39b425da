/*
 * Holds a story event until game time reaches an end time, then sets the event's daily flag, gives
 * its rewards, removes itself from the story manager's save list and destroys its GameObject. Run
 * either works out the end time or restores it from a save; GetEventToSave captures the event and
 * end time for saving.
 */
using System.Collections.Generic;
using UnityEngine;
using Prime31.StateKitLite;

public enum WaitNPCStates {
    None,
    Wait,
    Done
}

public class WaitNPC : StateKitLite<WaitNPCStates> {
    public Story.Event attachedEvent;
    private int time;

    public void Run(WaitEventSave saveInfo = null) {
        initialState = WaitNPCStates.None;

        if (saveInfo == null) {
            // Adds aux[0] to the current HHMM time, caps the sum at 1755, then passes it through
            // CorrectMilitaryTime.
            time = Game.CorrectMilitaryTime(Mathf.Min(Game.CurrentGameTime() + attachedEvent.aux[0], 1755));
        } else {
            // A restored timer keeps its saved end time rather than adding aux[0] again.
            time = saveInfo.time;
        }

        currentState = WaitNPCStates.Wait;
        Debug.LogFormat("[Wait NPC] Waiting from: {0} till: {1}", Game.CurrentGameTime(), time);
    }

    private void Wait_Tick() {
        // Checked each frame; an end time already in the past ends the wait on the first tick.
        if (Game.CurrentGameTime() >= time) {
            currentState = WaitNPCStates.Done;
        }
    }

    private void Done_Enter() {
        Debug.Log("[Wait NPC] Waiting is over");
        Globals.SetDailyFlag(attachedEvent.name);
        Globals.Rewards(attachedEvent.rewards);
        Game.Instance.storyManager.ActiveWaitEventsToSave.Remove(this);
        Destroy(gameObject);
    }

    public WaitEventSave GetEventToSave() {
        return new WaitEventSave {
            ETS = InGameSaveManager.GetEventToSave(attachedEvent),
            time = time
        };
    }
}
