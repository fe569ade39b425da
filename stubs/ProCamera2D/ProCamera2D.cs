// Stand-in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D): the camera component and the extensions GameCamera uses, keeping their values.
using System;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class ProCamera2D : MonoBehaviour
	{
		private static ProCamera2D instance;

		public static ProCamera2D Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<ProCamera2D>();
				}
				return instance;
			}
		}

		public bool FollowHorizontal { get; set; } = true;

		public bool FollowVertical { get; set; } = true;

		private void Awake()
		{
			instance = this;
		}

		// Moves the camera in the 2D plane at once; its depth stays.
		public void MoveCameraInstantlyToPosition(Vector3 cameraPos)
		{
			transform.position = new Vector3(cameraPos.x, cameraPos.y, transform.position.z);
		}

		public void CalculateScreenSize()
		{
		}

		public void Reset(bool centerOnTargets = true, bool resetSize = true, bool resetExtensions = true)
		{
		}

		/// <summary>
		/// Does nothing in this stub, unlike ProCamera2D, which moves the camera straight onto its
		/// targets.
		/// </summary>
		public void CenterOnTargets()
		{
		}
	}

	public class ProCamera2DForwardFocus : MonoBehaviour
	{
	}

	public class ProCamera2DCameraWindow : MonoBehaviour
	{
	}

	public class ProCamera2DNumericBoundaries : MonoBehaviour
	{
	}

	public class ProCamera2DShake : MonoBehaviour
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class MinMaxSliderAttribute : Attribute
	{
		public MinMaxSliderAttribute(float min, float max)
		{
			Min = min;
			Max = max;
		}

		public float Min { get; }

		public float Max { get; }
	}
}
