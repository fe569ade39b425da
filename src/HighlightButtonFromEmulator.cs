/*
 * Other code highlights a TV-mode Selectable by calling HighLight or UnHighlight, which only set a
 * flag. A coroutine applies that flag every tenth of a second. With switchColors it tints the
 * target graphic with the Selectable's highlighted colour; otherwise it swaps the image to the
 * SpriteState's highlighted sprite. Start reads those values once from the Selectable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HighlightButtonFromEmulator : MonoBehaviour
{
	private ColorBlock colors;

	private SpriteState spriteState;

	public Sprite standardSprite;

	private Selectable thisSelectable;

	public bool switchColors;

	private bool highlighIt = false;

	private void OnEnable()
	{
		StopCoroutine(HighLightCoroutine());
		StartCoroutine(HighLightCoroutine());
	}

	private void Start()
	{
		if (!Game.isTvOS && !Game.IsAndroidTV)
		{
			Object.Destroy(this);
		}
		thisSelectable = GetComponent<Selectable>();
		if (switchColors)
		{
			colors = thisSelectable.colors;
			StartCoroutine(HighLightCoroutine());
		}
		else
		{
			spriteState = thisSelectable.spriteState;
			StartCoroutine(HighLightCoroutine());
		}
	}

	public void RestartCoroutine()
	{
		StopCoroutine(HighLightCoroutine());
		StartCoroutine(HighLightCoroutine());
	}

	public void UnHighlight()
	{
		highlighIt = false;
	}

	public void HighLight()
	{
		highlighIt = true;
	}

	private IEnumerator HighLightCoroutine()
	{
		thisSelectable = GetComponent<Selectable>();
		while (true)
		{
			if (highlighIt)
			{
				if (switchColors)
				{
					thisSelectable.targetGraphic.color = colors.highlightedColor;
				}
				else
				{
					thisSelectable.image.sprite = spriteState.highlightedSprite;
				}
			}
			else if (switchColors)
			{
				// The unhighlighted tint is plain white, not the ColorBlock's normal colour.
				thisSelectable.targetGraphic.color = Color.white;
			}
			else
			{
				thisSelectable.image.sprite = standardSprite;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}
}
