/*
 * Runs a one-shot teleport: it waits until the player enters the Teleport state, then fades the
 * screen out. Once the screen is black, it waits half a second, moves the player to target and
 * resets the camera. It then fades back in, clears the player's TeleportPlayer flag and destroys
 * its own GameObject. target must be set before the player enters Teleport.
 */
using UnityEngine;
using Prime31.StateKitLite;

public enum TeleportPlayerStates
{
    Wait,
    FadeOut,
    Teleport,
    FadeIn,
    Done
}

public class TeleportPlayer : StateKitLite<TeleportPlayerStates>
{
    public Vector3 target;
    private float start;
    private float waitTime = .5f;


    public void Start()
    {
        initialState = TeleportPlayerStates.Wait;
    }

    private void Wait_Enter()
    {
        Debug.LogFormat("[Teleport Player] Teleport waiting...");
    }

    private void Wait_Tick()
    {
        if(Game.Instance.PC.CurrentState==PlayerState.Teleport)
        {
            currentState = TeleportPlayerStates.FadeOut;
        }
    }

    private void FadeOut_Enter()
    {
        Game.Instance.screenFader.FadeOut();
    }

    private void FadeOut_Tick()
    {
        // Waits for a fully black screen so the move and camera reset are never visible.
        if(Game.Instance.screenFader.IsBlack())
        {
            currentState = TeleportPlayerStates.Teleport;
        }
    }

    private void Teleport_Enter()
    {
        start = Time.time;
        Debug.LogFormat("[Teleport Player] Teleporting...");
    }

    private void Teleport_Tick()
    {
        // The 0.5 s pause is measured from Teleport_Enter, after the fade-out has finished.
        if(Time.time>=start + waitTime)
        {
            Game.Instance.PC.transform.position = target;
            Game.Instance.gameCamera.proCamera.Reset();
            currentState = TeleportPlayerStates.FadeIn;
        }
    }

    private void FadeIn_Enter()
    {
        Game.Instance.screenFader.FadeIn();
    }

    private void FadeIn_Tick()
    {
        if (Game.Instance.screenFader.IsClear())
        {
            currentState = TeleportPlayerStates.Done;
        }
    }

    private void Done_Enter()
    {
        // Clearing this flag and destroying the GameObject mean each instance teleports only once.
        Game.Instance.PC.TeleportPlayer = false;
        Destroy(this.gameObject);
    }

}
