/*
 * Deactivates its game object at Start unless the single enableCondition passes the global
 * condition check. The check runs once, so later changes to the condition have no effect.
 */
using UnityEngine;

public class ConditionalProp : MonoBehaviour
{
	public string enableCondition;

	private void Start()
	{
		System.Collections.Generic.List<string> conditions = new System.Collections.Generic.List<string>
		{
			enableCondition
		};
		Globals.PrecompileConditions(conditions);
		if (!Globals.CheckConditions(conditions))
		{
			base.gameObject.SetActive(false);
		}
	}
}
