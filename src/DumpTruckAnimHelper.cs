using UnityEngine;

public class DumpTruckAnimHelper : MonoBehaviour {

    public DumpTruck parent;

    /// <summary>
    /// Animation event at the end of the Stop clip; starts the garbageman work phase.
    /// </summary>
    public void StopAnimationEvent()
    {
        parent.InitGarbageMan();
    }
	
    public void StartAnimationEvent()
    {
        // Start the driving animation to indicate leaving the street
        parent.car.SetAnimation( Car.Animations.Go );
    }

}
