/*
 * Action that tells the StoryNPC on its object that idling is done, once per tree run, using the
 * NPC's last-done task ID as the guard.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;

[TaskCategory("Beat Cop")]
public class IdleNPCDone : BehaviorDesigner.Runtime.Tasks.Action
{
    private StoryNPC npc;

    public override void OnAwake()
    {
        npc = GetComponent<StoryNPC>();
        if (npc != null)
        {
            npc.lastDoneTaskID = -1;
        }
    }

    public override TaskStatus OnUpdate()
    {
        if (npc != null && npc.lastDoneTaskID >= base.ID)
        {
            return TaskStatus.Success;
        }

        npc.IdleDone();

        if (npc != null)
        {
            // Recording the ID makes any later pass through this task succeed without calling
            // IdleDone again.
            npc.lastDoneTaskID = base.ID;
        }

        return TaskStatus.Success;
    }
}
