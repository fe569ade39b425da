/*
 * Hunts the player and ends the game: Start pauses game time and begins in Wait, which holds the
 * agent until the player is not busy. Seek keeps retargeting the player's avatar and switches to
 * Destroy within 50 units. Destroy sets the game-over reason, terminates the player, plays a draw
 * clip facing them, panics nearby people and schedules Flee after 2 seconds. Flee runs at 1.3
 * times speed to the closer of the left and right spawn points.
 */
using Prime31.StateKitLite;
using UnityEngine;

public class HitmanNPC : StateKitLite<HitmanNPCStates>
{
    private PolyNavAgent agent;

    private Animator animator;

    private Transform _transform;

    private AutoAnimate autoAnimate;

    /// <summary>
    /// Destroy_Enter uses the first entry of rewards as the game-over reason, falling back to
    /// go_terminated when the list is empty.
    /// </summary>
    public Story.Event _event;

    /// <summary>
    /// Last position sent to the agent; Seek_Tick compares against it so SetDestination is only
    /// called when the player has moved.
    /// </summary>
    private Vector3 destination = Vector3.zero;

    private void Start()
    {
        this.agent = GetComponent<PolyNavAgent>();
        this.animator = GetComponent<Animator>();
        this.autoAnimate = GetComponent<AutoAnimate>();
        this._transform = transform;
        Game.Instance.PauseTime(true);
        this.initialState = HitmanNPCStates.Wait;
    }

    private void Wait_Enter()
    {
        this.agent.Stop();
    }

    private void Wait_Tick()
    {
        if (Game.Instance.PC.NotBusy)
        {
            this.currentState = HitmanNPCStates.Seek;
        }
    }

    private void Seek_Enter()
    {
        Debug.Log("[Hitman NPC] Seeking to destroy...");
        this.agent.SetDestination(Game.Instance.PC.AvatarTransform.position);
    }

    private void Seek_Tick()
    {
        // Both checks run every tick, so when the player is busy but already within 50 units the
        // later assignment wins and Destroy is entered.
        if (!Game.Instance.PC.NotBusy)
        {
            this.currentState = HitmanNPCStates.Wait;
        }
        Vector3 currentPos = Game.Instance.PC.AvatarTransform.position;
        if (Vector3.Distance(this.transform.position, currentPos) <= 50f)
        {
            this.currentState = HitmanNPCStates.Destroy;
        }
        if (currentPos != this.destination)
        {
            this.destination = currentPos;
            this.agent.SetDestination(destination);
        }
    }

    private void Destroy_Enter()
    {
        this.agent.Stop();
        this.autoAnimate.enabled = false;
        if (_event.rewards.Count > 0)
        {
            Globals.GameOverReason = _event.rewards[0];
        }
        else
        {
            Globals.GameOverReason = "go_terminated";
        }
        Game.Instance.PC.ChangeState(PlayerState.Terminated);
        Debug.Log("[Hitman NPC] Terminating player");

        Sounds.PostEvent("Play_Hitman", this.gameObject);

        Transform playerTransform = Game.Instance.PC.AvatarTransform;
        // Picks the clip by which side the player stands on; a player at the same x gets DrawLeft.
        if (playerTransform.position.x > _transform.position.x)
            animator.Play("DrawRight");
        else
            animator.Play("DrawLeft");

        // Scares nearby people around the midpoint between the hitman and the player, with 500 as
        // the second argument to Panic.
        Game.Instance.people.Panic((this.transform.position + Game.Instance.PC.transform.position) * 0.5f, 500f);
        this.Invoke("FleeNow", 2f);
    }

    private void FleeNow()
    {
        this.currentState = HitmanNPCStates.Flee;
    }

    private void Flee_Enter()
    {
        Debug.Log("[Hitman NPC] Fleeing the murder scene...");
        this.autoAnimate.enabled = true;
        Transform spawnLeft = SpawnPointsPool.GetSpawn("left");
        Transform spawnRight = SpawnPointsPool.GetSpawn("right");
        // A larger distance to the left spawn sends the hitman right, so he always heads for the
        // closer spawn, with ties going left.
        if (Vector3.Distance(this._transform.position, spawnLeft.position) > Vector3.Distance(this._transform.position, spawnRight.position))
        {
            Debug.Log("[Story Manager] Hitman NPC fleeing right");
            this.agent.maxSpeed = this.agent.maxSpeed * 1.3f;
            this.agent.SetDestination(spawnRight.position);
        }
        else
        {
            Debug.Log("[Story Manager] Hitman NPC fleeing left");
            this.agent.maxSpeed = this.agent.maxSpeed * 1.3f;
            this.agent.SetDestination(spawnLeft.position);
        }
    }
}
