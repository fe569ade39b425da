/*
 * On Android TV and tvOS, caches the button's color block for callers; elsewhere it removes
 * itself, though Destroy is deferred so Start still finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonsColorBank : MonoBehaviour
{
    private ColorBlock colors;
    // Use this for initialization
    void Start()
    {
        if (!Game.IsAndroidTV && !Game.isTvOS)
            Destroy(this);
        colors = GetComponent<Button>().colors;
    }

    public Color getStandardColor()
    {
        return colors.normalColor;
    }

    public Color getDisabledColor()
    {
        return colors.disabledColor;
    }
}
