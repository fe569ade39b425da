/*
 * Shows and hides a prop's sprites and navigation obstacle on a 0.2-second timer, using the
 * condition entries PropMaster supplies. Each entry is one show-then-hide cycle. Once an entry
 * shows the prop, only that same entry can hide it, and a hidden entry is marked used and skipped
 * from then on.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoryProp : MonoBehaviour
{
	public PolyNavObstacle obstacle;

	private SpriteRenderer[] renderers;

	private List<PropMaster.PropData> data;

	private PropMaster.PropData activeEntry;

	private bool shown;

	/// <summary>
	/// With no renderers, the object is disabled. An inactive object has its renderers turned off
	/// before it is activated, and activation fires OnEnable to start the timer. An already active
	/// object keeps its current renderer and shown state.
	/// </summary>
	public void Activate(List<PropMaster.PropData> data)
	{
		this.data = data;
		renderers = GetComponentsInChildren<SpriteRenderer>(includeInactive: true);
		if (renderers.Length == 0)
		{
			base.gameObject.SetActive(value: false);
			Debug.LogWarning("[Story Prop] No sprite renderer(s) to control visibility");
		}
		else if (!base.gameObject.activeInHierarchy)
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				renderers[i].enabled = false;
			}
			base.gameObject.SetActive(value: true);
			shown = false;
		}
	}

	private void CallUpdate()
	{
		// Entries are checked in list order within one pass. After entry i hides the prop, a later
		// entry can show it again in the same pass.
		for (int i = 0; i < data.Count; i++)
		{
			PropMaster.PropData propData = data[i];
			if (propData.used)
			{
				continue;
			}
			if (shown)
			{
				// The activeEntry test keeps another entry's hide conditions from hiding a prop it
				// did not show.
				if (Globals.CheckConditions(propData.hideConditions) && activeEntry == propData)
				{
					Debug.LogFormat("[Story Prop] Hide: {0} @{1}", base.name, Time.frameCount);
					for (int j = 0; j < renderers.Length; j++)
					{
						renderers[j].enabled = false;
					}
					if (obstacle != null)
					{
						obstacle.gameObject.SetActive(value: false);
					}
					if (!string.IsNullOrEmpty(propData.hideSoundEvent))
					{
						Sounds.PostEvent(propData.hideSoundEvent, base.gameObject);
					}
					propData.used = true;
					shown = false;
				}
			}
			else if (Globals.CheckConditions(propData.showConditions))
			{
				Debug.LogFormat("[Story Prop] Show: {0} @{1}", base.name, Time.frameCount);
				for (int k = 0; k < renderers.Length; k++)
				{
					renderers[k].enabled = true;
				}
				if (obstacle != null)
				{
					obstacle.gameObject.SetActive(value: true);
				}
				if (!string.IsNullOrEmpty(propData.showSoundEvent))
				{
					Sounds.PostEvent(propData.showSoundEvent, base.gameObject);
				}
				activeEntry = propData;
				shown = true;
			}
		}
	}

	private void OnEnable()
	{
		// The first check runs without delay, then every 0.2 seconds until the object is disabled.
		InvokeRepeating("CallUpdate", 0f, 0.2f);
	}

	private void OnDisable()
	{
		CancelInvoke("CallUpdate");
	}
}
