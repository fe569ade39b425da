/*
 * Value snapshot of a wanted NPC for saving. The constructor takes active, reported, event, stay
 * time, noticed, position and state, in that order.
 */
using UnityEngine;

public struct WantedNPCToSave
{
    public bool IsActive;
    public bool IsReported;
    public EventToSave attachedEvent;
    public float stayDuration;
    public bool isNoticed;
    public Vector3 position;
    public WantedNPCStates currentState;

    public WantedNPCToSave(bool IA, bool IR, EventToSave AE, float SD, bool IN, Vector3 P, WantedNPCStates CS)
    {
        IsActive = IA;
        IsReported = IR;
        attachedEvent = AE;
        stayDuration = SD;
        isNoticed = IN;
        position = P;
        currentState = CS;
    }

}
