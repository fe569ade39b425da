// Stand-in for the 2D colliders and Rigidbody2D: shapes placed by the transform; no physics solver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }

		public Rigidbody2D attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody2D>(); }
		}

		protected Vector2 Scale2D
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Vector2(Math.Abs(s.x), Math.Abs(s.y));
			}
		}

		/// <summary>
		/// Rotation is ignored, so local points are only scaled and moved, unlike Unity, which also
		/// rotates collider shapes with the transform.
		/// </summary>
		protected Vector2 WorldPoint(Vector2 local)
		{
			Vector3 p = transform.position;
			Vector3 s = transform.lossyScale;
			return new Vector2(p.x + local.x * s.x, p.y + local.y * s.y);
		}

		public virtual Bounds bounds
		{
			get
			{
				Vector2 c = WorldPoint(offset);
				return new Bounds(new Vector3(c.x, c.y, transform.position.z), Vector3.zero);
			}
		}

		public virtual bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		public override Bounds bounds
		{
			get
			{
				Vector2 c = WorldPoint(offset);
				Vector2 s = Scale2D;
				return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(size.x * s.x, size.y * s.y, 0f));
			}
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		float WorldRadius
		{
			get
			{
				Vector2 s = Scale2D;
				return radius * Math.Max(s.x, s.y);
			}
		}

		public override Bounds bounds
		{
			get
			{
				Vector2 c = WorldPoint(offset);
				float d = WorldRadius * 2f;
				return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(d, d, 0f));
			}
		}

		public override bool OverlapPoint(Vector2 point)
		{
			return (point - WorldPoint(offset)).magnitude <= WorldRadius;
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		// Replaced on each change, so an instantiated copy never shares paths with its original.
		List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };

		public int pathCount
		{
			get { return paths.Count; }
			set
			{
				List<Vector2[]> changed = new List<Vector2[]>(paths);
				while (changed.Count < value)
				{
					changed.Add(new Vector2[0]);
				}
				if (value >= 0 && changed.Count > value)
				{
					changed.RemoveRange(value, changed.Count - value);
				}
				paths = changed;
			}
		}

		public Vector2[] points
		{
			get { return GetPath(0); }
			set { SetPath(0, value); }
		}

		public Vector2[] GetPath(int index)
		{
			return (Vector2[])paths[index].Clone();
		}

		public void SetPath(int index, Vector2[] points)
		{
			List<Vector2[]> changed = new List<Vector2[]>(paths);
			while (changed.Count <= index)
			{
				changed.Add(new Vector2[0]);
			}
			changed[index] = points == null ? new Vector2[0] : (Vector2[])points.Clone();
			paths = changed;
		}

		public override Bounds bounds
		{
			get
			{
				Bounds b = new Bounds();
				bool first = true;
				foreach (Vector2[] path in paths)
				{
					foreach (Vector2 p in path)
					{
						Vector2 w = WorldPoint(p + offset);
						Vector3 v = new Vector3(w.x, w.y, transform.position.z);
						if (first)
						{
							b = new Bounds(v, Vector3.zero);
							first = false;
						}
						else
						{
							b.Encapsulate(v);
						}
					}
				}
				return first ? base.bounds : b;
			}
		}

		public override bool OverlapPoint(Vector2 point)
		{
			bool inside = false;
			foreach (Vector2[] path in paths)
			{
				for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
				{
					Vector2 a = WorldPoint(path[i] + offset);
					Vector2 b = WorldPoint(path[j] + offset);
					if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
					{
						inside = !inside;
					}
				}
			}
			return inside;
		}
	}

	public enum RigidbodyType2D
	{
		Dynamic = 0,
		Kinematic = 1,
		Static = 2
	}

	public enum ForceMode2D
	{
		Force = 0,
		Impulse = 1
	}

	public class Rigidbody2D : Component
	{
		public RigidbodyType2D bodyType { get; set; }
		public Vector2 velocity { get; set; }
		public float mass { get; set; } = 1f;

		public bool isKinematic
		{
			get { return bodyType == RigidbodyType2D.Kinematic; }
			set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		}

		/// <summary>
		/// Velocity changes at once here, unlike Unity, which applies the force during the next
		/// physics step.
		/// </summary>
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (bodyType != RigidbodyType2D.Dynamic)
			{
				return;
			}
			Vector2 dv = mass > 0f ? force / mass : Vector2.zero;
			velocity += mode == ForceMode2D.Impulse ? dv : dv * Time.fixedDeltaTime;
		}
	}
}
