/*
 * Behavior Designer action that sets a walker's splineMove speed through ChangeSpeed and finishes
 * in the same frame. OnStart does the work and stores the result, and OnUpdate only returns it,
 * giving Failure when the walker or its splineMove component is missing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SWS;

namespace BehaviorDesigner.Runtime.Tasks.SimpleWaypointSystem
{
    [TaskCategory("Beat Cop")]
    [TaskDescription("Set movement speed.")]
    [TaskIcon("SimpleWaypointSystemIcon.png")]
    public class SWSSpeed : Action
    {
        [Tooltip("Walker object")]
        public SharedGameObject walkerObject;
        [Tooltip("Speed")]
        public SharedFloat speed;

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
            // Speed is applied once at start; later changes to the shared float have no effect
            // until the task runs again.
            splineMove.ChangeSpeed(speed.Value);
            status = TaskStatus.Success;
        }





        public override TaskStatus OnUpdate()
        {
            return status;
        }





        public override void OnReset()
        {
            walkerObject = null;
            // After a reset no walker is set, so the task fails until one is assigned; speed goes
            // back to 1.
            speed = 1;
        }
    }
}
