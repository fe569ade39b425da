/*
 * Holds a standard and a highlighted sprite assigned in the Inspector.
 */
using UnityEngine;

public class SpriteBank : MonoBehaviour
{
    public Sprite StandardSprite;
    public Sprite HighlightedSprite;
}
