using UnityEngine;
using UnityEngine.UI;

public class ChangeSpriteHighLighScript : MonoBehaviour
{
	public Sprite highlightSprite;

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the sprite state below is still applied off
	/// TV.
	/// </summary>
	private void Start()
	{
		if (!Game.isTvOS && !Game.IsAndroidTV)
		{
			Object.Destroy(this);
		}
		SpriteState spriteState = GetComponent<Button>().spriteState;
		spriteState.highlightedSprite = highlightSprite;
		GetComponent<Button>().spriteState = spriteState;
	}
}
