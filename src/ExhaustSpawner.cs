/*
 * Spawns a pooled exhaust at this transform with zero local offset and rotation, and hands it the
 * idle and defective flags set here.
 */
using UnityEngine;
using PathologicalGames;

/// <summary> Exhaust spawner </summary>
public class ExhaustSpawner : MonoBehaviour {

	public bool idle;
	public bool defective;
	Transform ex;
	public Exhaust exhaust;

	// Use this for initialization
	void Start ()
	{
		ex = PoolManager.Pools["Exhausts"].Spawn("Exhaust");
		ex.SetParent(transform);
		ex.localPosition = Vector3.zero;
		ex.localEulerAngles = Vector3.zero;
		exhaust = ex.GetComponent<Exhaust>();
		exhaust.idle = idle;
		exhaust.defective = defective;
	}
}
