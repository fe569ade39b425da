// Stand-in for UnityEngine.Animator: keeps its parameters and the state last played; no clips run.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// Replaced on each change, so an instantiated copy never shares a table with its original.
		Dictionary<int, bool> bools = new Dictionary<int, bool>();
		AnimatorStateInfo state;

		RuntimeAnimatorController controller;

		// The scene's art is missing: an animator holds a blank controller named after its object until one is set.
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return controller ?? (controller = new RuntimeAnimatorController { name = gameObject.name }); }
			set { controller = value; }
		}
		public float speed { get; set; } = 1f;

		public void SetBool(string name, bool value)
		{
			Dictionary<int, bool> changed = new Dictionary<int, bool>(bools);
			changed[StringToHash(name)] = value;
			bools = changed;
		}

		public bool GetBool(string name)
		{
			bool value;
			return bools.TryGetValue(StringToHash(name), out value) && value;
		}

		/// <summary>
		/// The layer argument is ignored and any name is accepted, unlike Unity, which plays only
		/// states that exist in the controller on that layer.
		/// </summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			int dot = stateName.LastIndexOf('.');
			string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
			string fullPath = dot >= 0 ? stateName : "Base Layer." + stateName;
			SetState(StringToHash(shortName), StringToHash(fullPath), normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			SetState(stateNameHash, stateNameHash, normalizedTime);
		}

		void SetState(int shortHash, int fullHash, float normalizedTime)
		{
			state = new AnimatorStateInfo(shortHash, fullHash, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}

		public void StopPlayback()
		{
		}

		/// <summary>
		/// layerIndex is ignored and normalizedTime never advances here, unlike Unity, whose state
		/// info follows the clip playing on the given layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return state;
		}

		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int i = 0; i < 8; i++)
				{
					crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}
	}

	public struct AnimatorStateInfo
	{
		readonly int m_ShortName;
		readonly int m_FullPath;
		readonly float m_NormalizedTime;

		internal AnimatorStateInfo(int shortName, int fullPath, float normalizedTime)
		{
			m_ShortName = shortName;
			m_FullPath = fullPath;
			m_NormalizedTime = normalizedTime;
		}

		public int shortNameHash { get { return m_ShortName; } }
		public int fullPathHash { get { return m_FullPath; } }
		public float normalizedTime { get { return m_NormalizedTime; } }

		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return h == m_ShortName || h == m_FullPath;
		}
	}
}
