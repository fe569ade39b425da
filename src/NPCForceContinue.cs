/*
 * Action that marks the StoryNPC as allowed to continue and calls its Forced method once per run;
 * it fails when the object has no StoryNPC.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Beat Cop")]
public class NPCForceContinue : BehaviorDesigner.Runtime.Tasks.Action
{
	
	StoryNPC npc;
	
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
		
        if (npc != null)
        {
            // Set before Forced is called; WaitForNPCDone reads ContinueAction when deciding
            // whether an NPC may leave.
            npc.ContinueAction = true;
            npc.Forced();

			if (npc != null)
			{
				npc.lastDoneTaskID = base.ID;
			}
			
			return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }
}
