/*
 * Action that waits until a StoryNPC's activation conditions hold and the player can talk, then
 * calls GetReady and records its task ID; fail conditions end it early without readying the NPC.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("Beat Cop")]
public class StoryNPCReady : BehaviorDesigner.Runtime.Tasks.Action
{
	StoryNPC npc;
	const float RANGE = 40f;
	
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
		// On a repeat pass GetReady is called again only if this was the latest finished task and
		// the player can talk.
		if (npc != null && npc.lastDoneTaskID >= base.ID)
		{
			if (npc.lastDoneTaskID == base.ID && Game.Instance.PC.CanTalk)
			{
				npc.GetReady();
			}
			return TaskStatus.Success;
		}

		if (Globals.CheckFailConditions(npc.ConditionsFail))
		{
			Debug.Log("[Story NPC Ready] ConditionFail before activation. NPC: " + gameObject.name);
			
			if (npc != null)
			{
				npc.lastDoneTaskID = base.ID;
			}
			
			return TaskStatus.Success;
		}

		// The single condition "auto:range" means wait while any arrestable is active or while the
		// avatar is more than RANGE (40) away.
		if (npc.ConditionsActivate != null && npc.ConditionsActivate.Count == 1 && npc.ConditionsActivate[0] == "auto:range")
		{
			if (Game.Instance.storyManager.activeArrestableList.Count > 0)
			{
				return TaskStatus.Running;
			}
			
			if (Vector3.Distance(npc.transform.position, Game.Instance.PC.AvatarTransform.position) > RANGE)
			{
				return TaskStatus.Running;
			}
		}
		else if (!Globals.CheckConditions(npc.ConditionsActivate))
		{
			return TaskStatus.Running;
		}
		
		// Even with the conditions met, the task keeps Running until the player can talk.
		if (Game.Instance.PC.CanTalk)
		{
			npc.GetReady();
			if (npc != null)
			{
				npc.lastDoneTaskID = base.ID;
			}
			return TaskStatus.Success;
		}
		
		return TaskStatus.Running;
	}
}
