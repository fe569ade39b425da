// Stand-in for Prime31 TouchKit: swipe recognizers are kept; this engine has no touch input, so none is recognized.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum TKSwipeDirection
{
	Up = 4,
	Down = 8
}

public class TKSwipeRecognizer
{
	public event Action<TKSwipeRecognizer> gestureRecognizedEvent;
	public TKSwipeDirection completedSwipeDirection { get; private set; }
	public Vector2 startPoint { get; private set; }
	public Vector2 endPoint { get; private set; }
}

public static class TouchKit
{
	private static readonly List<TKSwipeRecognizer> recognizers = new List<TKSwipeRecognizer>();

	public static void addGestureRecognizer(TKSwipeRecognizer recognizer)
	{
		recognizers.Add(recognizer);
	}
}
