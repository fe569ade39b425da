/*
 * Keeps an overlay centred on the game camera and scaled to cover the screen. If no Game instance
 * exists at Start, it deactivates itself so LateUpdate never runs without a camera.
 */
using UnityEngine;

public class InteriorShadow : MonoBehaviour
{
    private Transform _transform;
    private Transform _cameraTransform;

    void Start()
    {
        _transform = transform;

        if (Game.Instance != null)
        {
            _cameraTransform = Game.Instance.gameCamera.transform;
        }
        else
        {
            gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Running in LateUpdate places the overlay after the camera has moved in this frame's Update
    /// calls.
    /// </summary>
    void LateUpdate()
    {
        _transform.position = new Vector3(_cameraTransform.position.x, _cameraTransform.position.y, 0.0f);
        // Scale is the screen size divided by DisplayScale, plus a margin of 32 wide and 8 high.
        Vector3 scale = new Vector3((float)(32 + Screen.width / Game.DisplayScale), (float)(8 + Screen.height / Game.DisplayScale), 1.0f);
        _transform.localScale = scale;
    }
}
