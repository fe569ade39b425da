/*
 * Blits each rendered camera frame through mat as a full-screen effect.
 */
using UnityEngine;

public class ExampleClass : MonoBehaviour
{
	public Material mat;

	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		Graphics.Blit(src, dest, mat);
	}
}
