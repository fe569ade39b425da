using UnityEngine;

/// <summary>
/// Marks a wheel of a car; TrafficCar finds its "rwheel" and "fwheel" through it.
/// </summary>
public class CarWheels : MonoBehaviour
{
}
