// Stand-in for UnityEngine.Quaternion: rotations with the engine's Euler order (Z, then X, then Y).
using System;
using System.Globalization;

namespace UnityEngine
{
	// Saved by its fields only, as the engine serializes it.
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion Euler(float x, float y, float z)
		{
			double hx = x * Math.PI / 360.0, hy = y * Math.PI / 360.0, hz = z * Math.PI / 360.0;
			Quaternion qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
			Quaternion qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
			Quaternion qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
			return qy * qx * qz;
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		public Vector3 eulerAngles
		{
			get
			{
				double m00 = 1 - 2 * (y * y + z * z), m02 = 2 * (x * z + w * y);
				double m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z), m12 = 2 * (y * z - w * x);
				double m20 = 2 * (x * z - w * y), m22 = 1 - 2 * (x * x + y * y);
				double sx = Math.Max(-1.0, Math.Min(1.0, -m12));
				double ex = Math.Asin(sx), ey, ez;
				if (Math.Abs(sx) < 0.9999999)
				{
					ey = Math.Atan2(m02, m22);
					ez = Math.Atan2(m10, m11);
				}
				else
				{
					ey = Math.Atan2(-m20, m00);
					ez = 0.0;
				}
				return new Vector3(WrapDegrees(ex), WrapDegrees(ey), WrapDegrees(ez));
			}
			set
			{
				this = Euler(value);
			}
		}

		static float WrapDegrees(double radians)
		{
			double d = radians * 180.0 / Math.PI % 360.0;
			if (d < 0)
			{
				d += 360.0;
			}
			if (d >= 359.99995 || d == 0.0)
			{
				d = 0.0;
			}
			return (float)d;
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			if (n.sqrMagnitude == 0f)
			{
				return identity;
			}
			double h = angle * Math.PI / 360.0;
			float s = (float)Math.Sin(h);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 f = fromDirection.normalized;
			Vector3 t = toDirection.normalized;
			if (f.sqrMagnitude == 0f || t.sqrMagnitude == 0f)
			{
				return identity;
			}
			float d = Vector3.Dot(f, t);
			if (d < -0.999999f)
			{
				Vector3 axis = Vector3.Cross(Vector3.right, f);
				if (axis.sqrMagnitude < 1E-06f)
				{
					axis = Vector3.Cross(Vector3.up, f);
				}
				return AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(f, t);
			return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion Inverse(Quaternion q)
		{
			float n = Dot(q, q);
			if (n == 0f)
			{
				return q;
			}
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static Quaternion Normalize(Quaternion q)
		{
			float m = (float)Math.Sqrt(Dot(q, q));
			if (m < Mathf.Epsilon)
			{
				return identity;
			}
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}

		public Quaternion normalized { get { return Normalize(this); } }

		public static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static float Angle(Quaternion a, Quaternion b)
		{
			float d = Math.Min(Math.Abs(Dot(a, b)), 1f);
			return d > 0.999999f ? 0f : (float)(Math.Acos(d) * 2.0 * 180.0 / Math.PI);
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			float s = Dot(a, b) < 0f ? -1f : 1f;
			return Normalize(new Quaternion(a.x + (s * b.x - a.x) * t, a.y + (s * b.y - a.y) * t, a.z + (s * b.z - a.z) * t, a.w + (s * b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			return SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			double cos = Dot(a, b);
			if (cos < 0)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				cos = -cos;
			}
			if (cos > 0.9995)
			{
				return LerpUnclamped(a, b, t);
			}
			double theta = Math.Acos(cos);
			double sin = Math.Sin(theta);
			float wa = (float)(Math.Sin((1 - t) * theta) / sin);
			float wb = (float)(Math.Sin(t * theta) / sin);
			return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float angle = Angle(from, to);
			if (angle == 0f)
			{
				return to;
			}
			return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
			float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}

		public static bool operator ==(Quaternion a, Quaternion b)
		{
			return Dot(a, b) > 0.999999f;
		}

		public static bool operator !=(Quaternion a, Quaternion b)
		{
			return !(a == b);
		}

		public bool Equals(Quaternion other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
		}

		public override bool Equals(object other)
		{
			return other is Quaternion && Equals((Quaternion)other);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
		}
	}
}
