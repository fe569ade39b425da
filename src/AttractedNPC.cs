/*
 * Holds a passing NPC in place at an attraction. Init stops its agent, disables AutoAnimate, plays
 * stand_back and schedules GoAway after a random 10 to 20 seconds by default. GoAway hands control
 * back to PassingNPC, sends it to its despawn point, leaves the parent Attraction and removes this
 * component.
 */
using UnityEngine;

public class AttractedNPC : MonoBehaviour
{
    public PassingNPC passingNPC;
    public GameObject spawn;
    public Attraction parent;

    private AutoAnimate autoAnimate;

    private bool isAttracted;
    private float attractionMinTime;
    private float attractionMaxTime;

    public void Init(float attractionMinTime = 10.0f, float attractionMaxTime = 20.0f)
    {
        // Repeated calls are ignored, so the pending departure and stored times are not reset.
        if (isAttracted)
        {
            return;
        }

        this.attractionMinTime = attractionMinTime;
        this.attractionMaxTime = attractionMaxTime;

        LookAt();
        isAttracted = true;
    }

    private void LookAt()
    {
        string clipName = string.Empty;

        autoAnimate = GetComponent<AutoAnimate>();
        autoAnimate.enabled = false;
        clipName = "stand_back";

        passingNPC.agent.Stop();

        Animator animator = GetComponent<Animator>();
        animator.speed = 1.0f;
        animator.Play(clipName, -1, 0);

        Invoke("GoAway", Random.Range(attractionMinTime, attractionMaxTime));
    }

    public void ForceGoAway()
    {
        // Replaces any pending departure with one 1 to 5 seconds away.
        CancelInvoke("GoAway");
        Invoke("GoAway", Random.Range(1.0f, 5.0f));
    }

    private void GoAway()
    {
        autoAnimate.enabled = true;
        passingNPC.enabled = true;
        passingNPC.agent.maxSpeed = passingNPC.actor.speed;
        passingNPC.agent.SetDestination(passingNPC.despawn.transform.position, passingNPC.DestinationCallback);
        parent.RemoveAttractedNPC(this);

        Destroy(this);
    }
}
