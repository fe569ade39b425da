/*
 * Action that hides the object's SpriteRenderer once per tree run and, when a StoryNPC is present,
 * records its task ID there so later passes skip it.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;


[TaskCategory("Beat Cop")]
public class DisableRenderer : Action
{
	private SpriteRenderer sr;
	private StoryNPC npc;
	
    public override void OnAwake()
    {
        sr = GetComponent<SpriteRenderer>();
		npc = GetComponent<StoryNPC>();
		
		if (npc != null)
		{
			npc.lastDoneTaskID = -1;
		}
    }
	
    public override TaskStatus OnUpdate()
    {
        // Tasks whose ID is at or below the NPC's recorded ID count as done; OnAwake resets that
        // ID to -1, so a new tree run does them again.
        if (npc != null && npc.lastDoneTaskID >= base.ID)
        {			
            return TaskStatus.Success;
        }
		
        if (sr != null)
        {			
			sr.enabled = false;
		}
		
		if (npc != null)
		{
			npc.lastDoneTaskID = base.ID;
		}
		
		return TaskStatus.Success;
    }
}
