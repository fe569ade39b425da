/*
 * Shared camera types: mode enums, a shake-layer settings struct, a struct of four corner points,
 * and six hook interfaces. Each hook pairs a method taking deltaTime with its own integer order
 * property, so implementers of one interface can be ranked against each other. Delta changers and
 * overriders take the current delta, position or size and return a value; pre- and post-movers
 * return nothing.
 */
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public enum AutoScaleMode : int
	{
		None = 0,
		Floor = 1,
		Ceil = 2,
		Round = 3,
	}

	[System.Serializable]
	public struct ConstantShakeLayer
	{
		/// <summary>
		/// Frequency holds a min and max pair in one Vector2; these attributes bound inspector
		/// editing (0.001-10 here, 0-100 below) but not values assigned from code.
		/// </summary>
		[MinMaxSlider(0.001f, 10f)]
		public Vector2 Frequency;

		[Range(0f, 100f)]
		public float AmplitudeHorizontal;

		[Range(0f, 100f)]
		public float AmplitudeVertical;

		[Range(0f, 100f)]
		public float AmplitudeDepth;
	}

	public enum EaseType : int
	{
		EaseInOut = 0,
		EaseOut = 1,
		EaseIn = 2,
		Linear = 3,
	}

	public enum FollowMode : int
	{
		BothAxis = 0,
		HorizontalAxis = 1,
		VerticalAxis = 2,
	}

	public interface IPositionDeltaChanger
	{
		Vector3 AdjustDelta(float deltaTime, Vector3 originalDelta);
		int PDCOrder { get; set; }
	}

	public interface IPositionOverrider
	{
		Vector3 OverridePosition(float deltaTime, Vector3 originalPosition);
		int POOrder { get; set; }
	}

	public interface IPostMover
	{
		void PostMove(float deltaTime);
		int PMOrder { get; set; }
	}

	public interface IPreMover
	{
		void PreMove(float deltaTime);
		int PrMOrder { get; set; }
	}

	public interface ISizeDeltaChanger
	{
		float AdjustSize(float deltaTime, float originalDelta);
		int SDCOrder { get; set; }
	}

	public interface ISizeOverrider
	{
		float OverrideSize(float deltaTime, float originalSize);
		int SOOrder { get; set; }
	}

	public enum MovementAxis : int
	{
		XY = 0,
		XZ = 1,
		YZ = 2,
	}

	public struct RaycastOrigins
	{
		public Vector3 TopRight;
		public Vector3 TopLeft;
		public Vector3 BottomRight;
		public Vector3 BottomLeft;
	}

	public enum TransitionFXDirection : int
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public enum TransitionFXSide : int
	{
		Left = 0,
		Right = 1,
		Up = 2,
		Down = 3,
	}

	public enum TransitionsFXShaders : int
	{
		Fade = 0,
		Circle = 1,
		Shutters = 2,
		Wipe = 3,
		Blinds = 4,
		Texture = 5,
	}

	public enum TriggerRailsMode : int
	{
		Disable = 0,
		Enable = 1,
	}

	public enum TriggerShape : int
	{
		CIRCLE = 0,
		RECTANGLE = 1,
	}

	public enum UpdateType : int
	{
		LateUpdate = 0,
		FixedUpdate = 1,
		ManualUpdate = 2,
	}
}
