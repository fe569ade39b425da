/*
 * Behavior Designer action that continues a walker's existing splineMove path and stays Running
 * until a chosen waypoint is reached. OnStart finds the splineMove on the walker, replaces every
 * waypoint event with an empty UnityEvent, hooks OnWaypointReached onto the target waypoint's
 * event and then calls Resume. OnUpdate only reports the status field, which the callback switches
 * to Success. A missing walker, component or event list fails the task at once.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BehaviorDesigner.Runtime.Tasks.SimpleWaypointSystem
{
    [TaskCategory("Beat Cop")]
    [TaskDescription("Resume movement from current waypoint.")]
    [TaskIcon("SimpleWaypointSystemIcon.png")]
    public class SWSResume : Action
    {
        [Tooltip("Walker object")]
        public SharedGameObject walkerObject;

        [Tooltip("Waypoint index that the task should keep executing until. -1 to disable.")]
        public SharedInt waitForWaypointIndex;

        /// <summary>
        /// Set by OnStart and later by OnWaypointReached; OnUpdate just returns it, so the task
        /// stays Running between the two.
        /// </summary>
        TaskStatus status;
        SWS.splineMove splineMove;





        public override void OnStart()
        {
            GameObject go = walkerObject.Value;
            if (go == null)
            {
                Debug.LogError("[SWSStart] Walker object not specified");
                status = TaskStatus.Failure;
                return;
            }
            else
            {
                splineMove = go.GetComponent<SWS.splineMove>();
                if (splineMove == null)
                {
                    Debug.LogError("[SWSStart] splineMove component not found");
                    status = TaskStatus.Failure;
                    return;
                }
            }


            if (splineMove.events == null)
            {
                status = TaskStatus.Failure;
                return;
            }
            for (int i = 0; i < splineMove.events.Count; i++)
            {
                // Replacing each event drops listeners left by earlier waypoint tasks on this
                // walker, so only this task's callback can end it.
                splineMove.events[i] = new UnityEvent();
            }
            int lastWaypointIndex = splineMove.waypoints.Length - 1;
            // A -1 or out-of-range target falls back to the last waypoint, e.g. 5 waypoints give
            // index 4; the clamped value is written back into the shared variable.
            if (waitForWaypointIndex.Value > lastWaypointIndex || waitForWaypointIndex.Value == -1)
            {
                waitForWaypointIndex.Value = lastWaypointIndex;
            }
            splineMove.events[waitForWaypointIndex.Value].AddListener(OnWaypointReached);

            splineMove.Resume();
            status = TaskStatus.Running;
        }





        public override TaskStatus OnUpdate()
        {
            return status;
        }





        public void OnWaypointReached()
        {
            // The walker is paused only when the target is not the last event slot; at the last
            // slot it is left as it is.
            if (waitForWaypointIndex.Value != splineMove.events.Count - 1)
                splineMove.Pause(0);

            status = TaskStatus.Success;
        }





        public override void OnReset()
        {
            walkerObject = null;
            waitForWaypointIndex = -1;
        }
    }
}
