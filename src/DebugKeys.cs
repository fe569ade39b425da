/*
 * Declares an empty component with no behavior of its own.
 */
using UnityEngine;
using Prime31.StateKitLite;

public class DebugKeys : MonoBehaviour {
	
}
