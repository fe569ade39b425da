/*
 * Registers its game object as a shadow occluder with the game camera and removes it later.
 * OnActivation picks the pairing: false uses Start and OnDestroy, so the object is listed once for
 * its lifetime; true uses OnEnable and OnDisable, so it is listed only while enabled.
 */
using UnityEngine;

public class AutoOccluder : MonoBehaviour
{
	public bool OnActivation;

	private void Start()
	{
		if (!OnActivation && Game.Instance != null && Game.Instance.gameCamera != null)
		{
			Game.Instance.gameCamera.AddShadowOccluder(base.gameObject);
		}
	}

	private void OnEnable()
	{
		if (OnActivation && Game.Instance != null && Game.Instance.gameCamera != null)
		{
			Game.Instance.gameCamera.AddShadowOccluder(base.gameObject);
		}
	}

	private void OnDestroy()
	{
		if (!OnActivation && Game.Instance != null && Game.Instance.gameCamera != null)
		{
			Game.Instance.gameCamera.RemoveShadowOccluder(base.gameObject);
		}
	}

	private void OnDisable()
	{
		if (OnActivation && Game.Instance != null && Game.Instance.gameCamera != null)
		{
			Game.Instance.gameCamera.RemoveShadowOccluder(base.gameObject);
		}
	}
}
