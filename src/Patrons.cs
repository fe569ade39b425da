/*
 * Each time the object is enabled, activates each child independently with probability chance.
 * With chance 0.5, about half the children show, rerolled on every enable.
 */
using UnityEngine;

public class Patrons : MonoBehaviour
{
	[Range(0.01f, 1f)]
	public float chance = 0.5f;

	private void OnEnable()
	{
		for (int i = 0; i < base.transform.childCount; i++)
		{
			Transform child = base.transform.GetChild(i);
			if (Random.value <= chance)
			{
				child.gameObject.SetActive(value: true);
			}
			else
			{
				child.gameObject.SetActive(value: false);
			}
		}
	}
}
