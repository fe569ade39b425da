/*
 * Switches exhaust particle emitters by the parent MoveVector's speed, using whether runEmitter is
 * playing to tell a fresh start or stop from an ongoing one.
 */
using UnityEngine;

public class Exhaust : MonoBehaviour {

	public ParticleSystem startEmitter;
	public ParticleSystem idleEmmiter;
	public ParticleSystem runEmitter;
	public ParticleSystem defectiveEmitter;
	[HideInInspector] public bool idle, defective;
	
	public bool isTowed;
	public float currentSpeed;
	private MoveVector mv;

	// Use this for initialization
	void Awake ()
	{
		mv = GetComponentInParent<MoveVector>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		currentSpeed = mv.GetSpeed;
	
		if( currentSpeed > 0 ) // Driving on
		{
			if( runEmitter.isStopped )
			{
				// While towed, runEmitter stays stopped, so this block runs again on every moving
				// frame without starting any emission.
				if( !isTowed ) runEmitter.Play();
				if( !idle & !isTowed ) startEmitter.Play();
				if( defective && !isTowed ) defectiveEmitter.Play();
				if( idle ) idleEmmiter.Stop();
			}
		}
		else // Stopped
		{
			if( runEmitter.isPlaying )
			{
				runEmitter.Stop();
				if( defective ) defectiveEmitter.Stop();
			}
			if( idle && idleEmmiter.isStopped && !isTowed ) idleEmmiter.Play();
		}
	}
}
