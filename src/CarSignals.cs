using UnityEngine;

/// <summary>
/// The turn signal lamps of a car; their positions also mark where light sparks appear.
/// </summary>
public class CarSignals : MonoBehaviour
{
	public Transform front;
	public Transform rear;

	public Transform GetFrontSignal()
	{
		return front;
	}

	public Transform GetRearSignal()
	{
		return rear;
	}

	public void SetBlinking(bool value)
	{
		if (front != null)
		{
			front.gameObject.SetActive(value);
		}
		if (rear != null)
		{
			rear.gameObject.SetActive(value);
		}
	}
}
