/*
 * On mobile platforms, disables every component listed in toDisable during Awake. On other
 * platforms it leaves them alone.
 */
using UnityEngine;

public class MobileDisabler : MonoBehaviour {

    public MonoBehaviour[] toDisable;

    void Awake()
    {
        if (!Application.isMobilePlatform) return;
        for (int i = 0; i < toDisable.Length; i++)
        {
            toDisable[i].enabled = false;
        }
    }
}
