// Stand-in for GoKit (Go, GoTweenConfig, GoTween, GoEaseType): only the members the game calls. Tweens advance with the frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Only six ease types here. The GoKit enum has many more, such as the sine, elastic and bounce
/// families.
/// </summary>
public enum GoEaseType
{
	Linear,
	QuadInOut,
	CubicIn,
	CubicOut,
	CubicInOut,
	BackEaseIn
}

public class GoTweenConfig
{
	internal class Prop
	{
		public string name;
		public bool local;
		public Vector3 end;
		public float endFloat;
		public bool relative;
		public Vector3 from;
		public float fromFloat;
		public PropertyInfo info;
	}

	internal readonly List<Prop> props = new List<Prop>();
	internal GoEaseType easeType = GoEaseType.Linear;
	internal float delay;
	internal Action<AbstractGoTween> onCompleteHandler;

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
	{
		props.Add(new Prop { name = "position", end = endValue, relative = isRelative });
		return this;
	}

	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
	{
		props.Add(new Prop { name = "localPosition", local = true, end = endValue, relative = isRelative });
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		props.Add(new Prop { name = propertyName, endFloat = endValue, relative = isRelative });
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}
}

public abstract class AbstractGoTween
{
	internal bool isPaused;

	public void pause()
	{
		isPaused = true;
	}

	public void play()
	{
		isPaused = false;
	}
}

public class GoTween : AbstractGoTween
{
	internal object target;
	internal float duration;
	internal GoTweenConfig config;
	internal float elapsed;
	internal bool started;

	public void destroy()
	{
		Go.Remove(this);
	}

	// Returns true once the tween has finished.
	internal bool Advance(float dt)
	{
		elapsed += dt;
		float t = elapsed - config.delay;
		if (t < 0f)
		{
			return false;
		}
		if (!started)
		{
			started = true;
			Begin();
		}
		float p = duration <= 0f ? 1f : Mathf.Clamp01(t / duration);
		Apply(Go.Ease(config.easeType, p));
		return p >= 1f;
	}

	private Transform TargetTransform()
	{
		Component c = target as Component;
		return target as Transform ?? (c != null ? c.transform : null);
	}

	private void Begin()
	{
		Transform tr = TargetTransform();
		foreach (GoTweenConfig.Prop prop in config.props)
		{
			if (prop.name == "position" || prop.name == "localPosition")
			{
				prop.from = prop.local ? tr.localPosition : tr.position;
				if (prop.relative)
				{
					prop.end += prop.from;
				}
				continue;
			}
			prop.info = target.GetType().GetProperty(prop.name, BindingFlags.Instance | BindingFlags.Public);
			if (prop.info == null)
			{
				Debug.LogError("[GoKit] No float property " + prop.name + " on " + target.GetType().Name);
				continue;
			}
			prop.fromFloat = (float)prop.info.GetValue(target, null);
			if (prop.relative)
			{
				prop.endFloat += prop.fromFloat;
			}
		}
	}

	private void Apply(float e)
	{
		Transform tr = TargetTransform();
		foreach (GoTweenConfig.Prop prop in config.props)
		{
			if (prop.name == "position" || prop.name == "localPosition")
			{
				Vector3 v = prop.from + (prop.end - prop.from) * e;
				if (prop.local)
				{
					tr.localPosition = v;
				}
				else
				{
					tr.position = v;
				}
			}
			else if (prop.info != null)
			{
				prop.info.SetValue(target, prop.fromFloat + (prop.endFloat - prop.fromFloat) * e, null);
			}
		}
	}
}

public class Go : MonoBehaviour
{
	private static Go instance;
	private readonly List<GoTween> tweens = new List<GoTween>();

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		if (instance == null)
		{
			GameObject go = new GameObject("[GoKit]");
			UnityEngine.Object.DontDestroyOnLoad(go);
			instance = go.AddComponent<Go>();
		}
		GoTween tween = new GoTween { target = target, duration = duration, config = config };
		instance.tweens.Add(tween);
		return tween;
	}

	internal static void Remove(GoTween tween)
	{
		if (instance != null)
		{
			instance.tweens.Remove(tween);
		}
	}

	public static void killAllTweensWithTarget(object target)
	{
		if (instance != null)
		{
			instance.tweens.RemoveAll(t => t.target == target);
		}
	}

	private void Update()
	{
		foreach (GoTween tween in tweens.ToArray())
		{
			if (!tweens.Contains(tween) || tween.isPaused)
			{
				continue;
			}
			UnityEngine.Object unityTarget = tween.target as UnityEngine.Object;
			if (tween.target == null || (!ReferenceEquals(unityTarget, null) && unityTarget == null))
			{
				tweens.Remove(tween);
				continue;
			}
			if (tween.Advance(Time.deltaTime))
			{
				tweens.Remove(tween);
				if (tween.config.onCompleteHandler != null)
				{
					tween.config.onCompleteHandler(tween);
				}
			}
		}
	}

	internal static float Ease(GoEaseType type, float t)
	{
		switch (type)
		{
			case GoEaseType.QuadInOut:
				return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case GoEaseType.CubicIn:
				return t * t * t;
			case GoEaseType.CubicOut:
				return 1f - (1f - t) * (1f - t) * (1f - t);
			case GoEaseType.CubicInOut:
				return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
			case GoEaseType.BackEaseIn:
				return t * t * (2.70158f * t - 1.70158f);
			default:
				return t;
		}
	}
}
