/*
 * Each frame, picks a walk or idle animation from the MoveVector movement. The movement angle is
 * smoothed by a DampedAngle, sorted into four 90-degree sectors, and animator speed scales with
 * movement speed. States are played by hashes built once from the Animations enum names, and only
 * when they differ from the current layer-0 state.
 */
using UnityEngine;


/// <summary>
/// Add AutoAnimate to a GameObject with an Animator.
/// Animator states should have the names as defined in the enum Animations below
/// </summary>
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(MoveVector))]
public class AutoAnimate : MonoBehaviour
{
    internal enum Animations
    {
        WalkLeft,
        WalkRight,
        WalkFront,
        WalkBack,
        Idle,
        StandFront
    }

    private MoveVector mvc;
    internal Animator animator;
    private int currentAnim;
    public int[] stateNameHashes;

    private static bool DrawDebug = true;

    private int stateAmount = System.Enum.GetValues(typeof(Animations)).Length;
    internal System.Collections.Generic.Dictionary<Animations, int> animations = new System.Collections.Generic.Dictionary<Animations, int>();

    private DampedAngle _dampedHeading = new DampedAngle { Tolerance = 3 };
    [Range(0, 50)]
    public float normalSpeed = 17;

    private float dampedHeading;
    private Vector3 mv;

    void Awake()
    {
        // Hashes are stored in enum declaration order, so (int)Animations.X indexes its hash.
        // Animator states must be named exactly like the enum members.
        stateNameHashes = new int[stateAmount];

        var i = 0;
        foreach (Animations a in System.Enum.GetValues(typeof(Animations)))
        {
            stateNameHashes[i] = Animator.StringToHash(a.ToString());
            i++;
        }

        mvc = GetComponent<MoveVector>();
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Updates the animation state of the liven gameobject.
    /// Makes sure it is not setting the same state agin
    /// </summary>
    public void UpdateState(int stateNum)
    {
        // Only a different state is played, so calling this every frame with the same index issues
        // no Play.
        currentAnim = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        int state = stateNameHashes[stateNum];

        if (state != currentAnim)
        {
            animator.Play(state);
        }
    }

    private void OnSpawned()
    {
        animator.Play(stateNameHashes[(int)Animations.Idle]);
    }

    private Vector3 GetVector(float angle)
    {
        return Quaternion.Euler(0, 0, angle) * Vector3.right;
    }

    private void DrawLine(Vector3 vector, Color color)
    {
        Debug.DrawLine(transform.position, transform.position + vector, color);
    }

    private void OnDrawGizmos()
    {
        // Gizmo lines show the raw move vector in white, the undamped heading in red and the
        // damped heading's tolerance band in green.
        if (DrawDebug)
        {
            var heading = _dampedHeading;

            if (mvc)
            {
                DrawLine(mvc.GetMoveVector * 15, Color.white);
            }

            // draw origin/original angle of damped heading
            DrawLine(GetVector(heading.Direct) * 10, Color.red);

            // draw damped heading dampedHeadingRight
            DrawLine(GetVector(heading.Damped - heading.Tolerance) * 10, Color.green);
            DrawLine(GetVector(heading.Damped + heading.Tolerance) * 10, Color.green);
        }
    }

    // Update is called once per frame
    void Update()
    {
        mv = mvc.GetMoveVector;
        if (mv.magnitude > 0)
        {
            // set new heading
            _dampedHeading.SetDirect(Mathf.Atan2(mv.y, mv.x) * Mathf.Rad2Deg);

            dampedHeading = _dampedHeading.Damped;

            // flipback because the animations are not yet spherical
            if (dampedHeading < -135)
            {
                UpdateState((int)Animations.WalkLeft);
            }
            else if (dampedHeading < -45)
            {
                UpdateState((int)Animations.WalkFront);
            }
            else if (dampedHeading < 45)
            {
                UpdateState((int)Animations.WalkRight);
            }
            else if (dampedHeading < 135)
            {
                UpdateState((int)Animations.WalkBack);
            }
            else
            {
                UpdateState((int)Animations.WalkLeft);
            }
        }
        else
        {
            UpdateState((int)Animations.Idle);
            _dampedHeading.Zero();
        }

        // Example: a move speed of 34 with normalSpeed 17 plays clips at double speed. normalSpeed
        // must stay above zero even though its slider allows 0.
        animator.speed = mvc.GetSpeed / normalSpeed;
    }
}
