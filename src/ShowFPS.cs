/*
 * Shows frame rate and memory figures from the AFPSCounter singleton in two text fields, visible
 * while the static Enable flag is true. Start configures the counters and clears Enable, and
 * Update shows or hides the fields when the flag changes.
 */
using UnityEngine;
using CodeStage.AdvancedFPSCounter.CountersData;
using TMPro;

public class ShowFPS : MonoBehaviour {

	public static bool Enable { get; set; }

	public TextMeshProUGUI textFPS;
	public TextMeshProUGUI textMemory;


    // Use this for initialization
	void Start () {		
		CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.Precise = false;
		CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.Allocated = true;
		CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.MonoUsage = true;
		CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.UpdateInterval = 0.5f;
		// Runs after anything set Enable earlier, so the display always starts hidden.
		Enable = false;
	}
	
	// Update is called once per frame
	void Update () {
		// The activeInHierarchy checks call SetActive only when the visible state differs from
		// Enable.
		if (Enable && !textFPS.gameObject.activeInHierarchy) {
			textFPS.gameObject.SetActive(true);
			textMemory.gameObject.SetActive(true);
		}

		if (!Enable && textFPS.gameObject.activeInHierarchy)
        {
			textFPS.gameObject.SetActive(false);
			textMemory.gameObject.SetActive(false);
		}

		// The texts are rebuilt every frame even while hidden. The first memory figure is
		// allocated plus Mono usage, and the second is the total.
		textFPS.text = string.Format("FPS: {0} AVG: {1}",
            CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.LastValue,
            CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.LastAverageValue);
		textMemory.text = string.Format("MEM: {0}MB of {1}MB",
            CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.LastAllocatedValue 
            + CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.LastMonoValue,
            CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.LastTotalValue);
	}
}
