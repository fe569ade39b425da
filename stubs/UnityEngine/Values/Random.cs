// Stand-in for UnityEngine.Random: a seedable xorshift128 generator (fixed seed 0 until InitState).
using System;

namespace UnityEngine
{
	public static class Random
	{
		public struct State
		{
			internal uint s0, s1, s2, s3;
		}

		/// <summary>
		/// Unity seeds its generator from an arbitrary value at engine start, so its sequences
		/// differ between runs, unlike this stub's.
		/// </summary>
		static State s = Seeded(0);

		static State Seeded(int seed)
		{
			State st;
			st.s0 = (uint)seed;
			st.s1 = st.s0 * 1812433253u + 1u;
			st.s2 = st.s1 * 1812433253u + 1u;
			st.s3 = st.s2 * 1812433253u + 1u;
			return st;
		}

		public static void InitState(int seed)
		{
			s = Seeded(seed);
		}

		public static State state
		{
			get { return s; }
			set { s = value; }
		}

		static uint Next()
		{
			uint t = s.s0 ^ (s.s0 << 11);
			s.s0 = s.s1;
			s.s1 = s.s2;
			s.s2 = s.s3;
			s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
			return s.s3;
		}

		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		public static float Range(float min, float max)
		{
			float t = value;
			return min * (1f - t) + max * t;
		}

		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			if (max < min)
			{
				return min - (int)(Next() % (uint)((long)min - max));
			}
			return min + (int)(Next() % (uint)((long)max - min));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = value * 2f * Mathf.PI;
				float r = (float)Math.Sqrt(value);
				return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = value * 2f * Mathf.PI;
				float r = (float)Math.Sqrt(1f - z * z);
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
		}
	}
}
