/*
 * On tvOS or Android TV, swaps a button's image to its pressed sprite while highlightRadio is set
 * and back otherwise. The image and sprites are static, so the last instance started drives them.
 */
using UnityEngine;
using UnityEngine.UI;

public class PressButtonOnMobile : MonoBehaviour
{
    public static bool highlightRadio;

    static Image showedImage;
    static Sprite standardSprite, pressedSprite;

    // Use this for initialization
    void Start()
    {
        // Destroy is deferred, so the static fields below are still assigned on other platforms.
        if (!Game.isTvOS && !Game.IsAndroidTV)
        {
            Destroy(this);
        }

        showedImage = GetComponent<Image>();
        standardSprite = showedImage.sprite;
        pressedSprite = GetComponent<Button>().spriteState.pressedSprite;
    }

    // Update is called once per frame
    void Update()
    {
        // While a real mouse hides the emulated cursor, the sprite keeps its current value.
        if (!MouseEmulatorScript.hideEmulatorCursor)
        {
            if (highlightRadio)
            {
                showedImage.sprite = pressedSprite;
            }
            else
            {
                showedImage.sprite = standardSprite;
            }
        }
    }
}
