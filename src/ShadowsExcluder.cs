using UnityEngine;

public class ShadowsExcluder : MonoBehaviour {

    /// <summary>
    /// The delay gives the game camera time to initialize before registering.
    /// </summary>
    void OnEnable()
    {
        //dirty dirty hack - need to ensure waiting for game's camera initialization
        Invoke("DoExclude", 0.03f);
    }

    private void DoExclude()
    {
        Game.Instance.gameCamera.AddShadowOccluder(gameObject);
    }

    void OnDisable()
    {
        // Assumes Game.Instance still exists when the object is disabled, including during scene
        // teardown.
        Game.Instance.gameCamera.RemoveShadowOccluder(gameObject);
    }
}
