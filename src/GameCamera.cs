/*
 * Drives the 2D game camera. It switches the ProCamera2D extensions, shadows and colour correction
 * between a fixed view at the origin and a view that follows the player. It also recomputes
 * display scale and orthographic size whenever the scene override or screen resolution changes.
 * Awake caches the sibling components and Start enters Fixed mode. LateUpdate calls ResetCamera
 * with Scenes.Last when the screen size no longer matches the stored width and height. Other
 * components reach the shadow effect's occluder and caster lists through it.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class GameCamera : MonoBehaviour
{
	public enum Modes
	{
		Fixed,
		Game
	}

	public enum Scenes
	{
		Last,
		Normal,
		Menu,
		Game,
		Precinct,
		Debriefing,
		GameOver
	}

	public static class Constants
	{
		public static int height = 360;
	}

	private enum Devices
	{
		iPhone5,
		iPhone6,
		iPhone7Plus,
		iPad,
		iPadProSmall,
		iPadProLarge
	}

	public Transform target;

	public float leftBorder;

	public float rightBorder;

	public float viewportLeft;

	public float viewportRight;

	public Image topMask;

	public Image bottomMask;

	public Transform cameraTransform;

	public static Scenes activeOverride = Scenes.Normal;

	public ProCamera2D proCamera;

	private ProCamera2DForwardFocus forwardFocus;

	private ProCamera2DCameraWindow cameraWindow;

	private ProCamera2DNumericBoundaries numericBoundaries;

	private ProCamera2DShake cameraShake;

	private ShadowEffect shadows;

	private ColorCorrectionController correctionController;

	private Camera _camera;

	public int width;

	public int height;

	private static Devices iOSDevice;

	private int qty;

	private float currentAvgFPS;

	/// <summary>
	/// Kept by ResetCamera so that a Scenes.Last request, as sent on a resolution change, reuses
	/// the previous override.
	/// </summary>
	private Scenes lastSceneOverride = Scenes.Normal;

	public Camera Camera
	{
		get
		{
			return _camera;
		}
	}

	/// <summary>
	/// Shadows are switched off in both modes. Fixed turns off the GUI, colour correction and
	/// camera following. Game turns them back on and follows the player.
	/// </summary>
	public void ChangeMode(Modes mode, Scenes sceneOverride)
	{
		switch (mode)
		{
		case Modes.Fixed:
			Game.EnableGUI(enable: false);
			shadows.enabled = false;
			correctionController.Deactivate();
			forwardFocus.enabled = false;
			cameraWindow.enabled = false;
			numericBoundaries.enabled = false;
			cameraShake.enabled = false;
			// The player is placed at the origin and made the target. The camera then jumps there
			// before ResetCamera recentres, and ProCamera2D is disabled only after that.
			Game.PlayerTransform.position = Vector3.zero;
			target = Game.PlayerTransform;
			ProCamera2D.Instance.MoveCameraInstantlyToPosition(new Vector3(0f, 0f, -1000f));
			ResetCamera(sceneOverride);
			cameraTransform.position = new Vector3(0f, 0f, cameraTransform.position.z);
			proCamera.enabled = false;
			Debug.Log("[Game Camera] Fixed mode");
			break;
		case Modes.Game:
			Game.EnableGUI(enable: true);
			target = Game.PlayerTransform;
			shadows.enabled = false;
			correctionController.Activate();
			forwardFocus.enabled = true;
			cameraWindow.enabled = true;
			numericBoundaries.enabled = true;
			cameraShake.enabled = true;
			proCamera.enabled = true;
			// The camera jumps to the player's x with y fixed at 0 before ResetCamera recalculates
			// size and recentres on the target.
			ProCamera2D.Instance.MoveCameraInstantlyToPosition(new Vector3(target.position.x, 0f, -1000f));
			ResetCamera(sceneOverride);
			Debug.Log("[Game Camera] Game mode");
			break;
		}
	}

	private void Awake()
	{
		_camera = GetComponent<Camera>();
		shadows = GetComponent<ShadowEffect>();
		correctionController = GetComponent<ColorCorrectionController>();
		proCamera = GetComponent<ProCamera2D>();
		forwardFocus = GetComponent<ProCamera2DForwardFocus>();
		cameraWindow = GetComponent<ProCamera2DCameraWindow>();
		numericBoundaries = GetComponent<ProCamera2DNumericBoundaries>();
		cameraShake = GetComponent<ProCamera2DShake>();
		cameraTransform = base.transform;
	}

	private void Start()
	{
		target = Game.PlayerTransform;
		ChangeMode(Modes.Fixed, Scenes.Normal);
	}

	/// <summary>
	/// Scenes.Last means "reuse the remembered override". Any other value replaces the remembered
	/// one.
	/// </summary>
	public void ResetCamera(Scenes sceneOverride)
	{
		if (sceneOverride == Scenes.Last)
		{
			sceneOverride = lastSceneOverride;
		}
		else
		{
			lastSceneOverride = sceneOverride;
		}
		width = Screen.width;
		height = Screen.height;
		// Integer division floors the result: 1080 / 360 = 3, and 900 / 360 = 2. Screens under 360
		// rows get scale 1.
		Game.DisplayScale = ((Screen.height >= Constants.height) ? Mathf.FloorToInt(Screen.height / Constants.height) : 1);
		float aspect = (float)Screen.width / Screen.height;
		// Narrow screens lose one step of scale, never going below 1. For example, 1024x768 gives
		// 768 / 360 = 2 and aspect 1.33, so the scale becomes 1. 1440x900 has aspect 1.6 and keeps
		// 2.
		if (aspect <= 1.59f && Game.DisplayScale > 1)
		{
			Game.DisplayScale--;
		}
		// Only Scenes.Game uses the tighter size of 140. Every other scene uses 180, half of the
		// 360 reference height.
		if (sceneOverride != Scenes.Game)
		{
			_camera.orthographicSize = 180f;
		}
		else
		{
			_camera.orthographicSize = 140f;
		}
		// ProCamera2D must remeasure the screen after the orthographic size changes, before it
		// resets and recentres on its targets.
		ProCamera2D.Instance.CalculateScreenSize();
		ProCamera2D.Instance.Reset(true, false, true);
		ProCamera2D.Instance.CenterOnTargets();
	}

	public void EnableShadows(bool enable)
	{
		if (shadows != null)
		{
			shadows.enabled = enable;
		}
	}

	public void AddShadowOccluder(GameObject gameObject)
	{
		// The Contains check keeps each occluder in the list once, however many times it is
		// registered.
		if (shadows != null && !shadows.occluders.Contains(gameObject))
		{
			shadows.occluders.Add(gameObject);
		}
	}

	public void RemoveShadowOccluder(GameObject gameObject)
	{
		if (shadows != null)
		{
			shadows.occluders.Remove(gameObject);
		}
	}

	public void AddShadowCaster(Renderer renderer)
	{
		if (shadows != null && !shadows.casters.Contains(renderer))
		{
			shadows.casters.Add(renderer);
		}
	}

	public void RemoveShadowCaster(Renderer renderer)
	{
		if (shadows != null)
		{
			shadows.casters.Remove(renderer);
		}
	}

	/// <summary>
	/// Tests only x, with inclusive bounds, against the viewport edges of Game.Instance's camera; y
	/// is ignored.
	/// </summary>
	public bool IsVectorInsideViewport(Vector3 pos)
	{
		if (pos.x >= Game.Instance.gameCamera.viewportLeft && pos.x <= Game.Instance.gameCamera.viewportRight)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Running mean: avg += (new - avg) / n. For example, readings of 30 then 60 give 30, then 30 +
	/// 30/2 = 45.
	/// </summary>
	private float UpdateCumulativeMovingAverageFPS(float newFPS)
	{
		qty++;
		currentAvgFPS += (newFPS - currentAvgFPS) / (float)qty;
		return currentAvgFPS;
	}

	private void LateUpdate()
	{
		// ResetCamera stores the new width and height, so this fires once per resolution change.
		if (Screen.width != width || Screen.height != height)
		{
			ResetCamera(Scenes.Last);
			Debug.LogFormat("[Game Camera] New screen resolution {0}x{1}", width, height);
		}
	}
}
