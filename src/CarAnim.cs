/*
 * Action that sets the Car on its own object to the chosen animation, passing 0f, and succeeds on
 * the same tick.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("Beat Cop")]
public class CarAnim : BehaviorDesigner.Runtime.Tasks.Action
{
	public Car.Animations anim;
	private Car car;
	
	public override void OnAwake()
	{
		car = GetComponent<Car>();
	}
	
    public override TaskStatus OnUpdate()
    {
        car.SetAnimation(anim, 0f);
        return TaskStatus.Success;
    }
}
