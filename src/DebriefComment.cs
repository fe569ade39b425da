using System.Collections.Generic;

/// <summary>
/// One line of the end-of-day debrief and the standings it changes.
/// </summary>
public class DebriefComment
{
	public string text;
	public Dictionary<StatsChange.StatChangeType, int> statChanges = new Dictionary<StatsChange.StatChangeType, int>();
}
