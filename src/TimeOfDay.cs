/*
 * Converts the current game time into spawn rates for cars, parked cars and crowds. It
 * interpolates between hourly entries in ten-entry tables and scales the result by fixed
 * multipliers.
 */
using UnityEngine;

public static class TimeOfDay
{
	private static readonly float[] CarSpawnFrequency = new float[10] { 1.4f, 1.3f, 1f, 0.5f, 0.3f, 0.3f, 0.5f, 1f, 1.3f, 1.4f };

	private static readonly float[] ParkingCarSpawnFrequency = new float[10] { 1f, 0.8f, 0.6f, 0.4f, 0.3f, 0.2f, 0.1f, 0.05f, 0.025f, 0.001f };

	private static readonly float[] CrowdSpawnFrequency = new float[10] { 1f, 0.9f, 0.5f, 0.5f, 1.1f, 1.1f, 0.5f, 0.5f, 0.9f, 1f };

	private static readonly float mobileModificator = 0.25f;

	private static readonly float mobileModificatorForParking = 0.75f;

	/// <summary>
	/// The time is read as hour*100+minute. Example: 930 gives hour 9, t 0.5 and indices 1 and 2,
	/// so cars get Lerp(1.3, 1, 0.5) = 1.15, times 0.25 = 0.2875. The 0.1 floor applies before
	/// scaling.
	/// </summary>
	private static float GetFrequency(float[] table)
	{
		int time = Game.CurrentGameTime();
		int hour = time / 100;
		int minute = time % 100;
		float t = minute / 60f;
		int fromIndex = Mathf.Clamp(hour - 8, 0, table.Length - 1);
		int toIndex = Mathf.Clamp(hour - 7, 0, table.Length - 1);
		return Mathf.Max(0.1f, Mathf.Lerp(table[fromIndex], table[toIndex], t));
	}

	public static float GetCarSpawnFrequency()
	{
		return GetFrequency(CarSpawnFrequency) * mobileModificator;
	}

	public static float GetParkingCarSpawnFrequency()
	{
		return GetFrequency(ParkingCarSpawnFrequency) * mobileModificatorForParking;
	}

	public static float GetCrowdSpawnFrequency()
	{
		return GetFrequency(CrowdSpawnFrequency) * mobileModificator;
	}
}
