using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The light images the player shows when checking a car's lights, one set per car kind. Each
/// child of this object is a set named after the car's lightsSetName, holding children named
/// frontBad, frontGood, rearBad and rearGood. Without any, a blank "default" set is made.
/// </summary>
public class CarLights : MonoBehaviour
{
	[System.Serializable]
	public class LightRef
	{
		public GameObject frontBad;
		public GameObject frontGood;
		public GameObject rearBad;
		public GameObject rearGood;
	}

	public Dictionary<string, LightRef> lightSets = new Dictionary<string, LightRef>();

	private void Awake()
	{
		foreach (Transform set in transform)
		{
			lightSets[set.name] = new LightRef
			{
				frontBad = Part(set, "frontBad"),
				frontGood = Part(set, "frontGood"),
				rearBad = Part(set, "rearBad"),
				rearGood = Part(set, "rearGood"),
			};
		}
		if (lightSets.Count == 0)
		{
			GameObject set = new GameObject("default");
			set.transform.SetParent(transform, false);
			lightSets[set.name] = new LightRef { frontBad = Part(set.transform, "frontBad"), frontGood = Part(set.transform, "frontGood"), rearBad = Part(set.transform, "rearBad"), rearGood = Part(set.transform, "rearGood") };
		}
	}

	private static GameObject Part(Transform set, string partName)
	{
		Transform t = set.Find(partName);
		if (t == null)
		{
			t = new GameObject(partName).transform;
			t.SetParent(set, false);
			t.gameObject.SetActive(false);
		}
		return t.gameObject;
	}
}
