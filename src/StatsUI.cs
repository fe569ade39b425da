using TMPro;
using UnityEngine.UI;

/// <summary>
/// The debrief widgets of one standing: its text and its positive and negative bars.
/// </summary>
[System.Serializable]
public class StatsUI
{
	public StatsChange.StatChangeType type;
	public TextMeshProUGUI statText;
	public Slider statPositiveSlider;
	public Slider statNegativeSlider;
}
