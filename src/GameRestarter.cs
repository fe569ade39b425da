/*
 * Sends the player back to the start scene whenever a scene loads without a Game object present,
 * except inside the start scene itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameRestarter : MonoBehaviour
{
	void Awake ()
    {
        if (SceneManager.GetActiveScene().name == "start")
        {
            Debug.Log("Restarter in start?");
            return;
        }

        if (FindObjectOfType(typeof(Game)) == null)
        {
            Debug.LogFormat("Restarting game from the start scene (current scene: {0})", SceneManager.GetActiveScene().name);
            SceneManager.LoadScene("start");
        }
    }
}
