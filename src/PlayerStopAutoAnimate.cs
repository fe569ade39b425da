/*
 * Action that copies its stopAutoAnimate flag onto the player held by Game.Instance and succeeds
 * at once.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Beat Cop")]
public class PlayerStopAutoAnimate : BehaviorDesigner.Runtime.Tasks.Action
{
    public bool stopAutoAnimate;

    public override TaskStatus OnUpdate()
    {
        Game.Instance.PC.stopAutoAnimate = stopAutoAnimate;
        return TaskStatus.Success;
    }
}
