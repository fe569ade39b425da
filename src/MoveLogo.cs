/*
 * Toggles a logo and blur image pair around the first time the main menu reaches ChooseProfile.
 * That moment is recorded in a static flag shared by all instances and never cleared here.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveLogo : MonoBehaviour
{
    static bool afterInitialize = false;
    public bool initialLogo = false;
    public Image Blur;
    public Image Logo;
	// Use this for initialization
	void Start ()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (MainMenu.Instance.GetCurrentState() == MainMenuStates.ChooseProfile)
            afterInitialize = true;
        // Instances marked initialLogo show the images before that moment and hide them after; all
        // others do the opposite.
        if (!initialLogo)
        {
            if(afterInitialize)
            {
                Blur.enabled = true;
                Logo.enabled = true;
            }
            else
            {
                Blur.enabled = false;
                Logo.enabled = false;
            }
        }
        else
        {
            if (afterInitialize)
            {
                Blur.enabled = false;
                Logo.enabled = false;
            }
            else
            {
                Blur.enabled = true;
                Logo.enabled = true;
            }
            
        }
	}


}
