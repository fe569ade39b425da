// Stand-in for UnityStandardAssets.ImageEffects.ImageEffectBase: holds the effect's shader and the material made from it; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ImageEffectBase : MonoBehaviour
	{
		public Shader shader;

		private Material effectMaterial;

		protected Material material
		{
			get
			{
				if (effectMaterial == null)
				{
					effectMaterial = new Material(shader);
				}
				return effectMaterial;
			}
		}
	}
}
