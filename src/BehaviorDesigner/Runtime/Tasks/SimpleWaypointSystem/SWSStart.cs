/*
 * Behavior Designer action that starts a walker on a PathManager path, optionally from a later
 * waypoint and in reverse, and stays Running until a chosen waypoint's event fires. OnStart checks
 * the walker and its component, sets the direction, trims the path's waypoint array when a start
 * index is given, starts the move and then restores the array. It then clears every waypoint event
 * and hooks OnWaypointReached to the target, whose call sets the Success that OnUpdate reports.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

namespace BehaviorDesigner.Runtime.Tasks.SimpleWaypointSystem
{
    [TaskCategory("Beat Cop")]
    [TaskDescription("Start Movement from the first waypoint")]
    [TaskIcon("SimpleWaypointSystemIcon.png")]
    public class SWSStart : Action
    {
        [Tooltip("Walker object")]
        public SharedGameObject walkerObject;
        [Tooltip("Define path name OR path object")]
        public SharedObject pathObject;
        [Tooltip("Waypoint index that the task should keep executing until. -1 to disable.")]
        public SharedInt waitForWaypointIndex;
        [Tooltip("Waypoint index that the task should start from executing until. -1 || 0 to disable.")]
        public SharedInt startFromWaypointIndex;
        [Tooltip("Check to reverse motion on the path")]
        public bool reverse;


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


            // Assigned before StartMove is called; the same flag also decides below which end of
            // the path is trimmed and which waypoint is the default target.
            splineMove.reverse = reverse;

            if (pathObject.Value != null && splineMove != null)
            {
                SWS.PathManager waypoints = pathObject.Value as SWS.PathManager;
                Transform[] originalWaypoints = waypoints.waypoints;

                if (startFromWaypointIndex.Value != -1 && startFromWaypointIndex.Value != 0)
                {
                    // This swaps the waypoints array of the shared PathManager only until
                    // StartMove has read it; the full list is put back right after.
                    ArrayList properties = new ArrayList(waypoints.waypoints);
                    if (!reverse)
                    {
                        // Forward: drops the first N waypoints, e.g. 6 waypoints with a start of 2
                        // keep the originals at 2..5.
                        properties.RemoveRange(0, startFromWaypointIndex.Value);
                    }
                    else
                    {
                        // Reverse: drops the last N instead, so the same 6 waypoints with a start
                        // of 2 keep the originals at 0..3.
                        properties.RemoveRange(properties.Count - startFromWaypointIndex.Value, startFromWaypointIndex.Value);
                    }
                    // ArrayList holds plain objects, so ToArray with the Transform type is needed
                    // to get a Transform[] back.
                    waypoints.waypoints = (Transform[])properties.ToArray(typeof(Transform));
                }

                splineMove.pathContainer = waypoints;
                splineMove.StartMove();
                waypoints.waypoints = originalWaypoints;

                if (splineMove.events == null)
                {
                    status = TaskStatus.Failure;
                    return;
                }

                for (int i = 0; i < splineMove.events.Count; i++)
                {
                    // Fresh events discard listeners added by earlier waypoint tasks on this
                    // walker, so only this task's callback remains.
                    splineMove.events[i] = new UnityEvent();
                }

                int lastWaypointIndex = splineMove.waypoints.Length - 1;
                // A -1 or too-large target becomes the path end in the direction of travel: index
                // 0 when reversed, the last index otherwise; the result is written back to the
                // shared variable.
                if (waitForWaypointIndex.Value > lastWaypointIndex || waitForWaypointIndex.Value == -1)
                {
                    if (reverse)
                    {
                        waitForWaypointIndex.Value = 0;
                    }
                    else
                    {
                        waitForWaypointIndex.Value = lastWaypointIndex;
                    }
                }
                splineMove.events[waitForWaypointIndex.Value].AddListener(OnWaypointReached);
                status = TaskStatus.Running;
            }
            else
            {
                // Reached when the path object is not set.
                Debug.LogError("[SWS Start] Path not specified");
                status = TaskStatus.Failure;
            }
        }





        public override TaskStatus OnUpdate()
        {
            return status;
        }





        public void OnWaypointReached()
        {
            // Pauses unless the target is the last event slot, so a reversed run that ends at
            // index 0 pauses there.
            if (waitForWaypointIndex.Value != splineMove.events.Count - 1)
                splineMove.Pause(0);

            status = TaskStatus.Success;
        }





        public override void OnReset()
        {
            walkerObject = null;
            pathObject = null;
            waitForWaypointIndex = -1;
        }
    }
}
