/*
 * Action that posts the named sound event on its own object through Sounds and succeeds; a null or
 * empty name posts nothing but still succeeds.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;

[TaskCategory("Beat Cop")]
public class PostSoundEvent : BehaviorDesigner.Runtime.Tasks.Action
{
    public string soundEvent;

    public override TaskStatus OnUpdate()
    {
        if (!string.IsNullOrEmpty(soundEvent))
        {
            Sounds.PostEvent(soundEvent, gameObject);
        }

        return TaskStatus.Success;
    }
}
