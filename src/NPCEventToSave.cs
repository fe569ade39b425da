/*
 * Groups one NPC's saved event, story NPC and behaviour tree records into a single value for
 * saving.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

public struct NPCEventToSave
{
    public EventToSave ETS;
    public StoryNPCToSave SNTS;
    public BehaviourTreeToSave BTTS;
    public NPCEventToSave(EventToSave eTS, StoryNPCToSave sNTS, BehaviourTreeToSave bTTS)
    {
        ETS = eTS;
        SNTS = sNTS;
        BTTS = bTTS;
    }
}
