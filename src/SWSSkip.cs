/*
 * Action that succeeds when the player's isSkipChecked flag is set and fails otherwise, so a tree
 * can branch on that flag.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;

[TaskCategory("Beat Cop")]
public class SWSSkip : BehaviorDesigner.Runtime.Tasks.Action
{
    public override TaskStatus OnUpdate()
    {
        if (Game.Instance.PC.isSkipChecked)
        {
            return TaskStatus.Success;
        }
        return TaskStatus.Failure;
    }
}
