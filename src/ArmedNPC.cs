/*
 * Drives an armed NPC through a Prime31 StateKitLite state machine: assigning currentState makes
 * the base class call the matching State_Enter, and it runs State_Tick while that state is
 * current. External code starts it with Init. The NPC then passes through Prepare (create the
 * sight and gun once) and DrawGun (face the player, reset accuracy, highlight). After that it
 * loops Aim, Shoot, then Aim or Reload. A hit ends the game and removes this component. The
 * player's shot, checked through IsHit and applied through GetHit, leads to Dead, which also
 * removes it. Any RobberNPC on the same object is told to return or die.
 */
using System;
using UnityEngine;
using Prime31.StateKitLite;
using Random = UnityEngine.Random;

[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(Actor))]
[RequireComponent(typeof(AutoAnimate))]
[RequireComponent(typeof(PolyNavAgent))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Gun))]
public class ArmedNPC : StateKitLite<ArmedNPCState>
{
    private Animator animator;
    private PolyNavAgent agent;
    private AutoAnimate autoAnimate;
    private float aimCooldown;
    private Vector3 bulletTargetPos;
    private bool isPCHit;
    /// <summary>
    /// Accuracy grows by baseHitChanceMod per shot up to baseHitChanceMax. Distance lowers it by up
    /// to hitDistMod as it nears maxDistMod; see CalculateHitChance.
    /// </summary>
    private float baseHitChanceCurrVal;
    private float baseHitChanceMod = 0.05f;
    private float baseHitChanceMax = 0.4f;
    private float hitDistMod = 0.25f;
    private float distanceToPCMod;
    private float maxDistMod = 250f;
    private float distanceToPC;
    private bool isLeftDir;
    private GameObject sightPrefabObj;
    private GameObject bulletContainer;
    private Actor actor;
    private BoxCollider2D collider2d;
    public CrossSight sight { get; private set; }
    private Gun gun;
    private float reloadTime = 0.5f;
    private float reloadTimeCurrVal;

    protected override void Awake()
    {
        base.Awake();
        initialState = ArmedNPCState.Initialize;

        animator = gameObject.GetComponent<Animator>();
        agent = GetComponent<PolyNavAgent>();
        autoAnimate = GetComponent<AutoAnimate>();
        actor = GetComponent<Actor>();
        collider2d = GetComponent<BoxCollider2D>();
    }

    public void ChangeState(ArmedNPCState state)
    {
        currentState = state;
    }

    public void Init()
    {
        // Stopping the agent and disabling AutoAnimate keep movement and walk animations from
        // overriding the draw and shoot clips.
        agent.Stop();
        autoAnimate.enabled = false;
        currentState = ArmedNPCState.Prepare;
    }

    void Prepare_Enter()
    {
        AddBulletContainer();
        AddCrossSight();
        AddGun();

        collider2d.enabled = true;

        currentState = ArmedNPCState.DrawGun;
    }

    private void AddGun()
    {
        // Set up only on the first Prepare; later passes keep the same Gun and do not call Init
        // again.
        if (gun != null) return;

        gun = GetComponent<Gun>();
        gun.Init(6);
    }

    private void AddBulletContainer()
    {
        bulletContainer = new GameObject("BulletContainer");
        bulletContainer.transform.SetParent(transform);
    }

    private void AddCrossSight()
    {
        // The sight is loaded only once, so re-entering Prepare does not stack a second
        // CrossSight.
        if (sightPrefabObj != null) return;

        sightPrefabObj = (GameObject) Instantiate(Resources.Load("CrossSight"));
        sightPrefabObj.transform.SetParent(transform);
        sightPrefabObj.transform.localPosition = (Vector2) new Vector3(0, 15);
        sight = sightPrefabObj.GetComponent<CrossSight>();
        sight.Init();
    }

    void DrawGun_Enter()
    {
        // The facing is fixed here from x positions alone and reused for every later shot. The NPC
        // does not turn if the player crosses over while it aims.
        if (Game.Instance.PC.transform.position.x > transform.position.x)
        {
            SetAnimation(animator.runtimeAnimatorController.name + "_DrawRight", 3f);
            isLeftDir = false;
        }
        else
        {
            SetAnimation(animator.runtimeAnimatorController.name + "_DrawLeft", 3f);
            isLeftDir = true;
        }

        // Accuracy restarts at zero on each draw but not on reload, so the first shots after
        // drawing have the lowest chance.
        baseHitChanceCurrVal = 0;

        actor.Highlight();
        sight.Show();
        currentState = ArmedNPCState.Aim;
    }

    void Aim_Enter()
    {
        aimCooldown = 1f;
        // Runs on every return to Aim. Each shot cycle waits one second and sends a panic with
        // value 500 at the midpoint between the NPC and the player.
        Game.Instance.people.Panic((transform.position+Game.Instance.PC.transform.position) * 0.5f, 500);
    }

    void Aim_Tick()
    {
        if (aimCooldown > 0)
        {
            aimCooldown -= Time.deltaTime;
            return;
        }

        isPCHit = CalculateHitChance();

        if (!isPCHit)
        {
            // A miss aims to the side the NPC faces, offset by the camera's viewport edge value,
            // at a random whole height from -40 to 39. A hit aims 50 units to the NPC's side of
            // the player and 10 to 14 units up.
            bulletTargetPos = Game.Instance.PC.transform.position + new Vector3(
                isLeftDir ? Game.Instance.gameCamera.viewportLeft : Game.Instance.gameCamera.viewportRight,
                Random.Range(-40, 40));
        }
        else
        {
            bulletTargetPos = Game.Instance.PC.transform.position + new Vector3(
                                  isLeftDir ? 50f : -50f,
                                  Random.Range(10, 15));
        }

        currentState = ArmedNPCState.Shoot;
    }

    private bool CalculateHitChance()
    {
        // Example: at distance 100 the distance factor is 100/250 = 0.4, costing 0.25 × 0.4 = 0.1.
        // The first shot (base 0.05) then has chance -0.05 and never hits; after eight shots (base
        // 0.4) it is 0.3. Distance is clamped to 10..250, so the penalty stays between 0.01 and
        // 0.25.
        if (baseHitChanceCurrVal < baseHitChanceMax)
        {
            baseHitChanceCurrVal += baseHitChanceMod;
        }

        distanceToPC = Game.Instance.PC.GetDistanceToPC(this.transform.position);
        distanceToPCMod = Mathf.Clamp(distanceToPC, 10, maxDistMod) / maxDistMod;

        float finalChance = (baseHitChanceCurrVal - (hitDistMod * distanceToPCMod));

        float dice = Random.Range(0f, 1f);

        return (dice < finalChance);
    }

    void Shoot_Enter()
    {
        if (!isLeftDir)
        {
            SetAnimation(animator.runtimeAnimatorController.name + "_ShootRight");
        }
        else
        {
            SetAnimation(animator.runtimeAnimatorController.name + "_ShootLeft");
        }

        gun.Shoot(bulletTargetPos, isLeftDir, ShootCallback, "Play_Revolver");
    }

    private void ShootCallback(bool isReached)
    {
        // Unity's overloaded equality makes a destroyed component equal null, so a callback that
        // arrives after this component was removed does nothing.
        if (this == null) return;

        if (isPCHit)
        {
            // On a hit the NPC leaves combat: walk animation comes back, any robber is sent back,
            // and the sight and this component are destroyed while the Actor and Gun stay.
            Globals.GameOverReason = "go_killed";
            Game.Instance.PC.ChangeState(PlayerState.Dead);
            actor.UnHighlight();
            autoAnimate.enabled = true;

            //Make the acompaining robber run off after player killed
            var robber = GetComponent<RobberNPC>();
            if (robber != null)
            {
                robber.ChangeState(RobberNPCState.Return);
            }

            Destroy(sight.gameObject);
            Destroy(this);
        }
        else
        {
            // A miss loops back to Aim while ammo remains. Otherwise Reload waits reloadTime (0.5
            // s) before reloading and aiming again.
            if (gun.HasAmmo())
            {
                currentState = ArmedNPCState.Aim;
            }
            else
            {
                currentState = ArmedNPCState.Reload;
            }
        }
    }

    private void SetAnimation(string anim, float speed = 1f)
    {
        animator.Play(anim, -1, 0);
    }

    public bool IsHit(out Vector2 pos)
    {
        // StopSightAndGetResult decides the hit. lastHitPos goes to world space through the
        // sight's transform on a hit but through the NPC's transform on a miss.
        if (sight.StopSightAndGetResult())
        {
            pos = sight.transform.TransformPoint(sight.lastHitPos);
            return true;
        }
        else
        {
            pos = transform.TransformPoint(sight.lastHitPos);
            return false;
        }
    }

    public void GetHit()
    {
        currentState = ArmedNPCState.Dead;
    }

    void Reload_Enter()
    {
        reloadTimeCurrVal = reloadTime;
    }

    void Reload_Tick()
    {
        if (reloadTimeCurrVal > 0)
        {
            reloadTimeCurrVal -= Time.deltaTime;
            return;
        }

        gun.Reload();
        currentState = ArmedNPCState.Aim;
    }

    /// <summary>
    /// Entered through GetHit. Any robber dies too, and removing this component ends the state
    /// machine while the object stays to play Die.
    /// </summary>
    void Dead_Enter()
    {
        RobberNPC robber = GetComponent<RobberNPC>();
        if (robber != null)
        {
            robber.ChangeState(RobberNPCState.Dead);
        }

        actor.UnHighlight();
        Destroy(sight.gameObject);
        SetAnimation("Die");

        Destroy(this);
    }
}
