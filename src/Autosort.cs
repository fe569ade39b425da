/*
 * Sets sprite sorting order from height. For example, y = 2.5 gives round(250) * -1 = -250, so
 * objects lower on screen draw over higher ones.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class Autosort : MonoBehaviour
{
	public bool doNotUpdate;

	private SpriteRenderer _renderer;

	private void Awake()
	{
		_renderer = GetComponent<SpriteRenderer>();
		// With doNotUpdate set, the order is computed once here and the component disables itself,
		// so LateUpdate never runs.
		if (doNotUpdate)
		{
			_renderer.sortingOrder = Mathf.RoundToInt(base.transform.position.y * 100f) * -1;
			base.enabled = false;
		}
	}

	private void LateUpdate()
	{
		_renderer.sortingOrder = Mathf.RoundToInt(base.transform.position.y * 100f) * -1;
	}
}
