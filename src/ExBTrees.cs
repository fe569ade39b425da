
/*
 * Indexes the assigned external behavior trees by their lowercased behavior name at Start,
 * skipping null entries. A later tree whose lowercased name matches an earlier one replaces it in
 * the dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Prime31.StateKitLite;

public class ExBTrees : MonoBehaviour 
{
    public ExternalBehaviorTree[] externalTrees;
    public Dictionary<string, ExternalBehaviorTree> trees = new Dictionary<string, ExternalBehaviorTree>();

	void Start () 
	{
        foreach(ExternalBehaviorTree et in externalTrees)
        {
            if(et != null)
            {
                var name = et.GetBehaviorSource().behaviorName.ToLower();
                trees[name] = et;
            }
        }
	}
}
