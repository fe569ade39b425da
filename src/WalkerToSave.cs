/*
 * Saved walker record holding its event, position, remaining stay time and state.
 */
using UnityEngine;

public class WalkerToSave
{
    public EventToSave ETS;
    public Vector3 position;
    public float stayDuration;
    public WalkerNPCStates state;
}
