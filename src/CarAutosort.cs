using UnityEngine;

/// <summary>
/// While on, sorts every sprite of the car by its height on screen, as Autosort does for one
/// sprite; cars switch it on only while they move between lanes.
/// </summary>
public class CarAutosort : MonoBehaviour
{
	public void SetValue(bool value)
	{
		enabled = value;
	}

	private void LateUpdate()
	{
		int order = Mathf.RoundToInt(transform.position.y * 100f) * -1;
		foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>())
		{
			r.sortingOrder = order;
		}
	}
}
