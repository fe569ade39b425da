/*
 * Each frame, works out the visible horizontal span of the main orthographic camera in world units
 * and stores its left and right edges in GameCamera.
 */
using UnityEngine;

public class GameCameraPost : MonoBehaviour
{
    private GameCamera gameCamera = null;

    private void Start()
    {
        gameCamera = GetComponent<GameCamera>();
    }
    private void Update()
    {
        // orthographicSize is half the visible height. Multiplying by width/height gives half the
        // width: size 5 at 1920x1080 gives about 8.89.
        float halfWidth = (Camera.main.orthographicSize * Screen.width) / Screen.height;
        gameCamera.viewportLeft = gameCamera.cameraTransform.position.x - halfWidth;
        gameCamera.viewportRight = gameCamera.cameraTransform.position.x + halfWidth;
    }
}
