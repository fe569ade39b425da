/*
 * Every frame, rounds the object's x and y to whole units and keeps z, so it stays on an integer
 * grid.
 */
using UnityEngine;

public class AutoSnap : MonoBehaviour
{
	private Transform _transform;

	private void Awake()
	{
		_transform = base.transform;
	}

	private void Update()
	{
		_transform.position = new Vector3(Mathf.RoundToInt(_transform.position.x), Mathf.RoundToInt(_transform.position.y), _transform.position.z);
	}
}
