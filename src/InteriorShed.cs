/*
 * While active, polls four global flags once a second and reacts to the first set one. A flag can
 * start the left smoke alone, start both smokes with a shared tint, or stop both. Each flag is
 * cleared once handled.
 */
using UnityEngine;

public class InteriorShed : MonoBehaviour, IOptionalInterior
{
	public ParticleSystem PSShedLeft;

	public ParticleSystem PSShedRight;

	public void SetActive(bool isActive)
	{
		if (isActive)
		{
			// Cancelling first stops repeated SetActive(true) calls from stacking pollers. The
			// first check runs immediately.
			base.CancelInvoke("CheckFlags");
			base.InvokeRepeating("CheckFlags", 0f, 1f);
		}
		else
		{
			base.CancelInvoke("CheckFlags");
		}
	}

	private void CheckFlags()
	{
		// The else-if chain handles one flag per tick, so if several are set, the later ones in
		// this order wait for following seconds.
		if (Globals.FlagIsSet("f_09_smoke1"))
		{
			this.PSShedLeft.Play(true);
			this.PSShedLeft.startColor = new Color(1f, 0.39215687f, 0.39215687f);
			Globals.ClearFlag("f_09_smoke1");
		}
		else if (Globals.FlagIsSet("f_09_smoke2"))
		{
			this.PSShedLeft.Play(true);
			this.PSShedLeft.startColor = new Color(1f, 0.2f, 1f);
			this.PSShedRight.Play(true);
			this.PSShedRight.startColor = new Color(1f, 0.2f, 1f);
			Globals.ClearFlag("f_09_smoke2");
		}
		else if (Globals.FlagIsSet("f_09_smoke3"))
		{
			this.PSShedLeft.Play(true);
			this.PSShedLeft.startColor = new Color(0.34901962f, 0.34901962f, 0f);
			this.PSShedRight.Play(true);
			this.PSShedRight.startColor = new Color(0.34901962f, 0.34901962f, 0f);
			Globals.ClearFlag("f_09_smoke3");
		}
		else if (Globals.FlagIsSet("f_09_nosmoke"))
		{
			this.PSShedLeft.Stop();
			this.PSShedRight.Stop();
			Globals.ClearFlag("f_09_nosmoke");
		}
	}
}
