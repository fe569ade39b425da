/*
 * Action that, on start, turns the object's PolyNavAgent on or off according to enable; when there
 * is no agent it does nothing.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;


[TaskCategory("Beat Cop")]
public class EnablePolyNavAgent : BehaviorDesigner.Runtime.Tasks.Action
{
    public bool enable = true;


	private PolyNavAgent agent;
	
    public override void OnAwake()
    {
        agent = GetComponent<PolyNavAgent>();
    }
	
    public override void OnStart()
    {
        if (agent != null)
        {			
			agent.enabled = enable;
        }
    }
}
