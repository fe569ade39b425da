// Stand-in for UnityEngine.Physics2D, RaycastHit2D and LayerMask: queries test the live colliders' bounds; no solver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}

		public Rigidbody2D rigidbody
		{
			get { return collider != null ? collider.attachedRigidbody : null; }
		}

		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.collider != null;
		}
	}

	public struct LayerMask
	{
		static readonly string[] layerNames = new string[32];

		static LayerMask()
		{
			layerNames[0] = "Default";
			layerNames[1] = "TransparentFX";
			layerNames[2] = "Ignore Raycast";
			layerNames[4] = "Water";
			layerNames[5] = "UI";
			// The project's own layers (named by the code); the layer numbers stand in for the project settings.
			layerNames[8] = "People";
			layerNames[9] = "Slots";
		}

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask m;
			m.m_Mask = intVal;
			return m;
		}

		public static string LayerToName(int layer)
		{
			return layer >= 0 && layer < 32 ? layerNames[layer] ?? "" : "";
		}

		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(layerNames, layerName);
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}

	public static class Physics2D
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static bool queriesHitTriggers = true;

		static List<Collider2D> Candidates(int layerMask)
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger))
				{
					list.Add(c);
				}
			}
			return list;
		}

		// Entry distance along the segment origin + dir * t (0 <= t <= maxT) into the collider's bounds, or -1.
		static float Enter(Collider2D c, Vector2 origin, Vector2 dir, float maxT, out Vector2 normal)
		{
			Bounds b = c.bounds;
			float tMin = 0f, tMax = maxT;
			normal = Vector2.zero;
			for (int axis = 0; axis < 2; axis++)
			{
				float o = origin[axis], d = dir[axis], lo = b.min[axis], hi = b.max[axis];
				if (Math.Abs(d) < 1E-12f)
				{
					if (o < lo || o > hi)
					{
						return -1f;
					}
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				float sign = -1f;
				if (t1 > t2)
				{
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
					sign = 1f;
				}
				if (t1 > tMin)
				{
					tMin = t1;
					normal = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
				}
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax)
				{
					return -1f;
				}
			}
			return tMin;
		}

		/// <summary>
		/// Every collider is tested as its axis-aligned bounds, so circles and polygons are hit at
		/// the edges of their boxes, unlike Unity, which casts against the real shapes.
		/// </summary>
		static RaycastHit2D[] Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			Vector2 dir = direction.normalized;
			float maxT = dir == Vector2.zero ? 0f : distance;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Candidates(layerMask))
			{
				Vector2 normal;
				float t = Enter(c, origin, dir, maxT, out normal);
				if (t >= 0f)
				{
					RaycastHit2D hit = new RaycastHit2D();
					hit.collider = c;
					hit.point = origin + dir * t;
					hit.normal = normal;
					hit.distance = t;
					hit.fraction = maxT > 0f && !float.IsInfinity(maxT) ? t / maxT : 0f;
					hits.Add(hit);
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit2D[] hits = Cast(origin, direction, distance, layerMask);
			return hits.Length > 0 ? hits[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, distance, layerMask);
		}

		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(start, end - start, (end - start).magnitude, layerMask);
		}

		public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
		{
			return Cast(start, end - start, (end - start).magnitude, layerMask);
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			Collider2D[] all = OverlapPointAll(point, layerMask);
			return all.Length > 0 ? all[0] : null;
		}

		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			// Results keep the order of the scene search, unlike Unity, which sorts them by
			// increasing Z, so OverlapPoint takes whichever match is found first.
			return Candidates(layerMask).FindAll(c => c.OverlapPoint(point)).ToArray();
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			Collider2D[] all = OverlapCircleAll(point, radius, layerMask);
			return all.Length > 0 ? all[0] : null;
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			// The circle is tested against each collider's bounds, not its shape, so box corners
			// of circles and polygons can match where Unity would report no overlap.
			return Candidates(layerMask).FindAll(c =>
			{
				Bounds b = c.bounds;
				float dx = Math.Max(b.min.x - point.x, Math.Max(0f, point.x - b.max.x));
				float dy = Math.Max(b.min.y - point.y, Math.Max(0f, point.y - b.max.y));
				return dx * dx + dy * dy <= radius * radius;
			}).ToArray();
		}
	}
}
