/// <summary>
/// The standings a debrief comment changes.
/// </summary>
public class StatsChange
{
	public enum StatChangeType
	{
		Money,
		Police,
		Mafia,
		Gang,
		People,
		None,
	}
}
