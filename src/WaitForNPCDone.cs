/*
 * Action that stays Running until its StoryNPC may leave; it fails when there is no NPC or a
 * forced break is set.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("Beat Cop")]
public class WaitForNPCDone : BehaviorDesigner.Runtime.Tasks.Action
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
		
		if (npc == null || npc.ForcedBreak)
		{
			return TaskStatus.Failure;
		}
		
		// Fail conditions end the wait only outside a conversation.
		if (Globals.CheckFailConditions(npc.ConditionsFail) && !npc.IsDuringConversation)
		{
			Debug.Log("[Wait for NPC Done] ConditionFail. NPC: " + gameObject.name);
			
			if (npc != null)
			{
				npc.lastDoneTaskID = base.ID;
			}
			
			return TaskStatus.Success;
		}
		
		// Leaving needs both ContinueAction, set for example by NPCForceContinue, and the leave
		// conditions.
		if (npc.ContinueAction && Globals.CheckConditions(npc.ConditionsLeave))
		{
			if (npc != null)
			{
				npc.lastDoneTaskID = base.ID;
			}
			
			return TaskStatus.Success;
		}
		
		return TaskStatus.Running;
	}
}
