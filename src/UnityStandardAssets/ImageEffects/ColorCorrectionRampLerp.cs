/*
 * Image effect that passes two ramp textures and a blend value to its material and blits the frame
 * through it. ColorCorrectionController sets lerpValue and toggles the component.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ColorCorrectionRampLerp : ImageEffectBase
	{
		public Texture textureRamp1;

		public Texture textureRamp2;

		[Range(0f, 1f)]
		public float lerpValue;

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			// The material properties are set every frame, so changes to the fields apply on the
			// next rendered frame.
			base.material.SetTexture("_RampTex0", textureRamp1);
			base.material.SetTexture("_RampTex1", textureRamp2);
			base.material.SetFloat("_LerpVal", lerpValue);
			Graphics.Blit(source, destination, base.material);
		}
	}
}
