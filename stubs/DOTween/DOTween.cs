// Stand-in for DOTween (DG.Tweening): only the members the game calls. Tweens advance with the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public enum RotateMode
	{
		FastBeyond360
	}

	/// <summary>
	/// Holds no delay, loop, ease or callback settings, which DOTween tweens carry, so each tween
	/// plays once from start to end.
	/// </summary>
	public class Tween
	{
		internal UnityEngine.Object target;
		internal float duration;
		internal float elapsed;
		internal Action<float> apply;
		internal Action begin;
		internal bool started;
	}

	public class Tweener : Tween
	{
	}

	public static class DOTween
	{
		private static TweenRunner runner;

		internal static Tweener Add(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
		{
			if (runner == null)
			{
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<TweenRunner>();
			}
			Tweener t = new Tweener { target = target, duration = duration, begin = begin, apply = apply };
			runner.tweens.Add(t);
			return t;
		}

		// Ease.OutQuad, the default ease.
		internal static float Ease(float t)
		{
			return 1f - (1f - t) * (1f - t);
		}
	}

	internal class TweenRunner : MonoBehaviour
	{
		internal readonly List<Tween> tweens = new List<Tween>();

		private void Update()
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (t.target == null)
				{
					tweens.Remove(t);
					continue;
				}
				if (!t.started)
				{
					t.started = true;
					t.begin();
				}
				t.elapsed += Time.deltaTime;
				float p = t.duration <= 0f ? 1f : Mathf.Clamp01(t.elapsed / t.duration);
				t.apply(DOTween.Ease(p));
				if (p >= 1f)
				{
					tweens.Remove(t);
				}
			}
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			Vector3 from = Vector3.zero;
			return DOTween.Add(target, duration, () => from = target.localScale, p => target.localScale = Vector3.Lerp(from, endValue, p));
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
		{
			Vector3 from = Vector3.zero;
			// FastBeyond360: the euler angles run the whole way, so 720 turns twice.
			return DOTween.Add(target, duration, () => from = target.eulerAngles, p => target.eulerAngles = Vector3.Lerp(from, endValue, p));
		}

		public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
		{
			Color from = default(Color);
			return DOTween.Add(target, duration, () => from = target.color, p => target.color = Color.Lerp(from, endValue, p));
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			float from = 0f;
			return DOTween.Add(target, duration, () => from = target.color.a, p =>
			{
				Color c = target.color;
				c.a = Mathf.Lerp(from, endValue, p);
				target.color = c;
			});
		}
	}
}
