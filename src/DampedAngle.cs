/*
 * Keeps an angle in degrees and a damped copy that moves only when the two differ by more than
 * Tolerance, staying exactly Tolerance behind. After Zero, the next SetDirect snaps the damped
 * value; a fresh struct instead damps toward the first value from 0.
 */
using System.Diagnostics;
using UnityEngine;

public struct DampedAngle
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    float direct;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    float damped;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    float tolerance;
	private bool _zeroed;

    public float Direct { get { return direct; } private set { direct = value; } }
    public float Damped { get { return damped; } private set { damped = value; } }
    public float Tolerance { get { return tolerance; } set { tolerance = value; } }

	public void SetDirect(float value)
	{
		Direct = value;
		if (_zeroed)
		{
			Damped = value;
			_zeroed = false;
		}
		else
		{
			CalculateDamped();
		}
	}

	public void Zero()
	{
		_zeroed = true;
	}

    private void CalculateDamped()
    {
        float delta = Wrap(Direct - Damped);
        float magnitude = Mathf.Abs(delta);
        if (magnitude > Tolerance)
        {
            // Example: Tolerance 5, Direct 170, Damped -170: delta wraps 340 to -20, step is -15,
            // and Damped -185 wraps to 175.
            float step = Mathf.Sign(delta) * (magnitude - Tolerance);
            Damped = Wrap(Damped + step);
        }
    }

    private static float Wrap(float value)
    {
        if (value < -180)
            value += 360;
        else if (value > 180)
            value -= 360;
        return value;
    }
}
