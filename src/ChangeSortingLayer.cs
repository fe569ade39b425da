/*
 * Action that, when it starts, moves the object's SpriteRenderer to the named sorting layer; the
 * renderer is looked up once in OnAwake.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;

[TaskCategory("Beat Cop")]
public class ChangeSortingLayer : BehaviorDesigner.Runtime.Tasks.Action
{
    public string sortingLayerName;

	private SpriteRenderer ren;
	
    public override void OnAwake()
    {
        ren = GetComponent<SpriteRenderer>();
    }
	
    public override void OnStart()
    {
        ren.sortingLayerName = sortingLayerName;
    }
}
