/*
 * On tvOS or Android TV, Awake replaces the Button's highlighted colour with highlightColor;
 * elsewhere the component removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuChangeColorHighlightScript : MonoBehaviour
{
	public Color highlightColor;

	private void Awake()
	{
		if (!Game.isTvOS && !Game.IsAndroidTV)
		{
			Object.Destroy(this);
		}
		else
		{
			ColorBlock colors = GetComponent<Button>().colors;
			colors.highlightedColor = highlightColor;
			GetComponent<Button>().colors = colors;
		}
	}

	private void Update()
	{
	}
}
