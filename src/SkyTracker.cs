/*
 * Gives the sky a parallax effect. Each frame it moves from its start position by a quarter of the
 * camera's horizontal offset and a tenth of the player's vertical offset, keeping z. Until both
 * the player and the camera have been found, it looks for them and does not move.
 */
using UnityEngine;

public class SkyTracker : MonoBehaviour
{

    Transform myTransform;
    Transform avatarTransform;
    Transform cameraTransform;
    Vector3 start;

    void Start()
    {
        myTransform = transform;
        start = myTransform.position;
        avatarTransform = null;
        cameraTransform = null;
    }

    // Update is called once per frame
    void Update()
    {
        if (avatarTransform == null || cameraTransform == null)
        {
            if (Game.Instance.PC != null)
            {
                avatarTransform = Game.Instance.PC.transform;
            }
            if (Game.Instance.gameCamera != null)
            {
                cameraTransform = Game.Instance.gameCamera.transform;
            }
        }
        else
        {
            // Example: with start x 0 and camera x 100, the sky sits at x 25.
            myTransform.position = new Vector3(start.x + (cameraTransform.position.x - start.x) / 4.0f, start.y + (avatarTransform.position.y - start.y) / 10.0f, start.z);
        }
    }
}
