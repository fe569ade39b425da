/*
 * Tracks how far its transform moved since the last frame, exposing that as a unit direction
 * vector and a speed in units per second.
 */
using UnityEngine;

public class MoveVector : MonoBehaviour
{
	private Transform _t;
	private Vector3 prevPos;
	public Vector3 moveVector;

    public Vector3 GetMoveVector
    {

        get { return moveVector;}
    }

    public float GetSpeed { get; set; }

    private void Start()
	{
		_t = transform;
		prevPos = _t.position;
	}
	
	private void Update()
	{
		if (_t.position == prevPos)
		{
			moveVector = Vector3.zero;
		}
		else
		{
			moveVector = (_t.position - prevPos);
		}
		// Speed is taken before normalizing; for example, a move of 0.5 in a 0.02 second frame
		// gives 25.
		GetSpeed = moveVector.magnitude / Time.deltaTime;
        moveVector.Normalize();
		
		prevPos = _t.position;
	}
}
