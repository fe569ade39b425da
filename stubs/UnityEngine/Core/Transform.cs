// Stand-in for UnityEngine.Transform: hierarchy (enumerable over children), local and world position, rotation, scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		private Vector3 localPos = new Vector3(0f, 0f, 0f);
		private Quaternion localRot = new Quaternion(0f, 0f, 0f, 1f);
		private Vector3 localScl = new Vector3(1f, 1f, 1f);

		protected Transform()
		{
		}

		internal void CopyLocal(Transform from)
		{
			localPos = from.localPos;
			localRot = from.localRot;
			localScl = from.localScl;
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null)
				{
					t = t.parentTransform;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return children[index];
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentTransform || ReferenceEquals(p, this))
			{
				return;
			}
			for (Transform a = p; a != null; a = a.parentTransform)
			{
				if (ReferenceEquals(a, this))
				{
					Debug.LogError("Cannot parent " + name + " under its own child.");
					return;
				}
			}
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			bool was = owner.activeInHierarchy;
			bool keptOnLoad = root.owner.dontDestroy;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = p;
			if (p != null)
			{
				p.children.Add(this);
			}
			else
			{
				owner.dontDestroy = keptOnLoad;
			}
			if (worldPositionStays)
			{
				Vector3 ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
				localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
				rotation = wr;
				position = wp;
			}
			Engine.ActiveChanged(owner, was);
		}

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; }
		}

		public Quaternion localRotation
		{
			get { return localRot; }
			set { localRot = value; }
		}

		public Vector3 localScale
		{
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : Mul(parentTransform.rotation, localRot); }
			set { localRot = parentTransform == null ? value : Mul(Inverse(parentTransform.rotation), value); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRot.eulerAngles; }
			set { localRot = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 lossyScale
		{
			get
			{
				if (parentTransform == null)
				{
					return localScl;
				}
				// This stub multiplies scales axis by axis and ignores parent rotation, unlike
				// Unity, which derives lossyScale from the full world matrix, so the two differ
				// under a rotated, unevenly scaled parent.
				Vector3 ps = parentTransform.lossyScale;
				return new Vector3(ps.x * localScl.x, ps.y * localScl.y, ps.z * localScl.z);
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 r = Rotate(localRot, new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z));
			Vector3 inParent = new Vector3(localPos.x + r.x, localPos.y + r.y, localPos.z + r.z);
			return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			Vector3 r = Rotate(Inverse(localRot), new Vector3(inParent.x - localPos.x, inParent.y - localPos.y, inParent.z - localPos.z));
			return new Vector3(Div(r.x, localScl.x), Div(r.y, localScl.y), Div(r.z, localScl.z));
		}

		public void Translate(Vector3 translation)
		{
			Vector3 d = Rotate(rotation, translation);
			Vector3 p = position;
			position = new Vector3(p.x + d.x, p.y + d.y, p.z + d.z);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z));
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform c in t.children)
				{
					if (c.name == part)
					{
						next = c;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		public int GetSiblingIndex()
		{
			if (parentTransform != null)
			{
				return parentTransform.children.IndexOf(this);
			}
			int i = 0;
			foreach (GameObject g in Engine.LiveObjects())
			{
				if (g.transformComponent.parentTransform == null && g.isAsset == owner.isAsset)
				{
					if (ReferenceEquals(g, owner))
					{
						return i;
					}
					i++;
				}
			}
			return 0;
		}

		public void SetSiblingIndex(int index)
		{
			// In this stub a root object keeps its place, unlike Unity, which moves it among the
			// scene's root objects.
			if (parentTransform == null)
			{
				return;
			}
			List<Transform> list = parentTransform.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		private static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		internal static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n == 0f)
			{
				return new Quaternion(0f, 0f, 0f, 1f);
			}
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		internal static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			if (q.x == 0f && q.y == 0f && q.z == 0f)
			{
				return v;
			}
			float tx = 2f * (q.y * v.z - q.z * v.y);
			float ty = 2f * (q.z * v.x - q.x * v.z);
			float tz = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
