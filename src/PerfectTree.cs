using UnityEngine;
using BehaviorDesigner.Runtime;

/// <summary>
/// Gives static access to a behavior tree asset through Me, the last instance to run Awake.
/// </summary>
public class PerfectTree : MonoBehaviour {

	public ExternalBehaviorTree perfectTree;
    static public PerfectTree Me;

    void Awake()
    {
        Me = this;
    }

	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
