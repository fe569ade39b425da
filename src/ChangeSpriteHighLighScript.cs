using UnityEngine;
using UnityEngine.UI;

public class ChangeSpriteHighLighScript : MonoBehaviour
{
	public Sprite highlightSprite;

	/// <summary>
	/// Off TV the script removes itself and leaves the button's sprites as they are.
	/// </summary>
	private void Start()
	{
		if (!Game.isTvOS && !Game.IsAndroidTV)
		{
			Object.Destroy(this);
			return;
		}
		SpriteState spriteState = GetComponent<Button>().spriteState;
		spriteState.highlightedSprite = highlightSprite;
		GetComponent<Button>().spriteState = spriteState;
	}
}
