/*
 * Every quarter second, picks one of four colour-ramp effects from the current game time and sets
 * its blend value. All four are disabled first, so at most one stays on. Start begins the
 * repeating call through Activate; Deactivate switches every effect and the timer off.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class ColorCorrectionController : MonoBehaviour
{
	public ColorCorrectionRampLerp correction1;

	public ColorCorrectionRampLerp correction2;

	public ColorCorrectionRampLerp correction3;

	public ColorCorrectionRampLerp correction4;

	private void Start()
	{
		Activate();
	}

	public void Deactivate()
	{
		correction1.enabled = false;
		correction2.enabled = false;
		correction3.enabled = false;
		correction4.enabled = false;
		base.enabled = false;
		// Stopping the repeating UpdateCorrections keeps the effects off until Activate runs
		// again.
		CancelInvoke();
	}

	public void Activate()
	{
		base.enabled = true;
		// Runs UpdateCorrections at once, then every 0.25 seconds.
		InvokeRepeating("UpdateCorrections", 0f, 0.25f);
	}

	private void UpdateCorrections()
	{
		correction1.enabled = false;
		correction2.enabled = false;
		correction3.enabled = false;
		correction4.enabled = false;
		// Before 945, correction1 sits at 0. Each window (945–1015, 1145–1215, 1345–1415,
		// 1545–1615) ramps one effect. Between windows the next effect sits at 0. After 1615,
		// correction4 holds at 1.
		int time = Game.CurrentGameTime();
		float lerpValue = 0f;
		if (time < 945)
		{
			correction1.enabled = true;
			correction1.lerpValue = 0f;
		}
		if (time >= 945 && time <= 1015)
		{
			// Worked values: 945 gives 0, 959 gives 14/30 ≈ 0.47, 1000 gives 0.5, and 1015 gives
			// 15/30 + 0.5 = 1.0.
			lerpValue = ((time >= 1000) ? ((float)(time - 1000) / 30f + 0.5f) : ((float)(time - 945) / 30f));
			correction1.enabled = true;
			correction1.lerpValue = lerpValue;
		}
		if (time > 1015 && time < 1145)
		{
			correction2.enabled = true;
			correction2.lerpValue = 0f;
		}
		if (time >= 1145 && time <= 1215)
		{
			lerpValue = ((time >= 1200) ? ((float)(time - 1200) / 30f + 0.5f) : ((float)(time - 1145) / 30f));
			correction2.enabled = true;
			correction2.lerpValue = lerpValue;
		}
		if (time > 1215 && time < 1345)
		{
			correction3.enabled = true;
			correction3.lerpValue = 0f;
		}
		if (time >= 1345 && time <= 1415)
		{
			lerpValue = ((time >= 1400) ? ((float)(time - 1400) / 30f + 0.5f) : ((float)(time - 1345) / 30f));
			correction3.enabled = true;
			correction3.lerpValue = lerpValue;
		}
		if (time > 1415 && time < 1545)
		{
			correction4.enabled = true;
			correction4.lerpValue = 0f;
		}
		if (time >= 1545 && time <= 1615)
		{
			lerpValue = ((time >= 1600) ? ((float)(time - 1600) / 30f + 0.5f) : ((float)(time - 1545) / 30f));
			correction4.enabled = true;
			correction4.lerpValue = lerpValue;
		}
		if (time > 1615)
		{
			correction4.enabled = true;
			correction4.lerpValue = 1f;
		}
	}
}
