/*
 * Drives this button's Animator by polling instead of input events. Every tenth of a second, while
 * the mouse emulator's cursor is shown, it sets exactly one of Disabled, Highlighted or Normal and
 * clears Pressed. Highlighted is used when the emulator's getCPI() returns this component.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ControllPinedItems : MonoBehaviour
{
	private Button thisBtn;

	private Animator thisAnim;

	private void Start()
	{
		thisBtn = GetComponent<Button>();
		thisAnim = GetComponent<Animator>();
		StartCoroutine(cUpdate());
	}

	private IEnumerator cUpdate()
	{
		while (true)
		{
			if (base.enabled && !MouseEmulatorScript.hideEmulatorCursor)
			{
				// A non-interactable button takes precedence over being the emulator's current
				// item, so it is never drawn highlighted.
				if (!thisBtn.interactable)
				{
					thisAnim.SetBool("Pressed", false);
					thisAnim.SetBool("Normal", false);
					thisAnim.SetBool("Highlighted", false);
					thisAnim.SetBool("Disabled", true);
				}
				else if (MouseEmulatorScript.instance.getCPI() == this)
				{
					thisAnim.SetBool("Pressed", false);
					thisAnim.SetBool("Normal", false);
					thisAnim.SetBool("Highlighted", true);
					thisAnim.SetBool("Disabled", false);
				}
				else
				{
					thisAnim.SetBool("Pressed", false);
					thisAnim.SetBool("Normal", true);
					thisAnim.SetBool("Highlighted", false);
					thisAnim.SetBool("Disabled", false);
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
}
