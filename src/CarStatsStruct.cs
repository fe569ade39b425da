/// <summary>
/// Saved copy of the day's car statistics (Globals.CarStats).
/// </summary>
public struct CarStatsStruct
{
	public int spawned;
	public int badTires;
	public int badLights;

	public CarStatsStruct(bool fromCurrent)
	{
		spawned = fromCurrent ? Globals.CarStats.spawned : 0;
		badTires = fromCurrent ? Globals.CarStats.badTires : 0;
		badLights = fromCurrent ? Globals.CarStats.badLights : 0;
	}
}
