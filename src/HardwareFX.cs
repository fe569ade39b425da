/*
 * Offers a static Instance slot, static effect flags, and static CarLightsOn and CarLightsOff
 * entry points. CarLightsOn takes a squad flag that defaults to true.
 */
using UnityEngine;

public class HardwareFX : MonoBehaviour
{
    private static HardwareFX _instance;
    public static HardwareFX Instance
    {
        get { return _instance; }
        private set { _instance = value; }
    }

    private static bool alienFX;
    private static bool logitechFX;
    private static bool effectOn;
    private static bool squadCar;

    public static void CarLightsOn(bool squad = true)
    {
    }

    public static void CarLightsOff()
    {
    }
}
