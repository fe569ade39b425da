using UnityEngine;

/// <summary>
/// A street garbage container. Its bags (child objects) show how full it is; the garbageman
/// takes them one at a time.
/// </summary>
public class GarbageContainer : MonoBehaviour
{
	public GameObject[] bags;
	public int shownBagsAmount;
	[HideInInspector]
	public bool isBusy;

	private const int DEFAULT_CAPACITY = 3;

	public int Capacity
	{
		get { return bags != null && bags.Length > 0 ? bags.Length : DEFAULT_CAPACITY; }
	}

	public bool IsFull
	{
		get { return shownBagsAmount >= Capacity; }
	}

	private void Start()
	{
		shownBagsAmount = Mathf.Clamp(shownBagsAmount, 0, Capacity);
		ShowBags();
	}

	public void AddBag()
	{
		if (!IsFull)
		{
			shownBagsAmount++;
			ShowBags();
		}
	}

	/// <summary>
	/// Takes away bag number `bag` (1-based), so the container shows one bag less.
	/// </summary>
	public void HideBag(int bag)
	{
		if (bags != null && bag >= 1 && bag <= bags.Length && bags[bag - 1] != null)
		{
			bags[bag - 1].SetActive(false);
		}
		shownBagsAmount = Mathf.Max(0, shownBagsAmount - 1);
	}

	private void ShowBags()
	{
		if (bags == null)
		{
			return;
		}
		for (int i = 0; i < bags.Length; i++)
		{
			if (bags[i] != null)
			{
				bags[i].SetActive(i < shownBagsAmount);
			}
		}
	}
}
