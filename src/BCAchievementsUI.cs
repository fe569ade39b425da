/*
 * Button hooks that open the platform's native achievements screen or ask BCAchievements.Instance
 * to reload achievement state.
 */
using UnityEngine;
using UnityEngine.UI;

public class BCAchievementsUI : MonoBehaviour {

    public void ShowNativeUI()
    {
        TelteVel.GamingPlatformManager.Achievements.ShowNativeAchievementUi();
    }
    public void UpdateAchievements()
    {
        BCAchievements.Instance.UpdateAchievements();
    }
}
