/*
 * Vibration on/off button. If the device has no vibrator, the button's root object is destroyed.
 * Otherwise the icon follows VibrationManager.VibrationOn on Awake and on each enable.
 * ToggleVibration flips the setting and, when turning it on, gives a minor vibration as feedback.
 */
using UnityEngine;
using UnityEngine.UI;
using VibrationSystem;

public class VibUIControl : MonoBehaviour
{
    public GameObject VibBtnRootObj;
    public Image      VibrImg;
    public Sprite     VibrOnSprite;
    public Sprite     VibrOffSprite;

    private void Awake()
    {
        if (!VibrationManager.HasVibrator())
        {
            Debug.LogError("NO VIBRATOR");
            Destroy(VibBtnRootObj);
            // The return skips the sprite setup for a device without a vibrator.
            return;
        }
        if(VibrationManager.VibrationOn)
        {
            VibrImg.sprite = VibrOnSprite;
            Debug.LogError("Awake VibrationOn");
        }
        else
        {
            VibrImg.sprite = VibrOffSprite;
            Debug.LogError("Awake VibrationOff");
        }
    }
    private void OnEnable()
    {
        if (VibrationManager.VibrationOn)
        {
            VibrImg.sprite = VibrOnSprite;
            Debug.LogError("OnEnable VibrationOn");
        }
        else
        {
            VibrImg.sprite = VibrOffSprite;
            Debug.LogError("OnEnable VibrationOff");
        }
    }
    public void ToggleVibration()
    {
        VibrationManager.VibrationOn = !VibrationManager.VibrationOn;
        if (VibrationManager.VibrationOn)
        {
            Debug.LogError("ToggleVibration VibrationOn");
            // A vibration plays only when turning on, to confirm that the setting works.
            VibrationManager.Vibrate(VibrationType.Minor);
            VibrImg.sprite = VibrOnSprite;
        }
        else
        {       
            Debug.LogError("ToggleVibration VibrationOff");
            VibrImg.sprite = VibrOffSprite;
        }
    }
}
