// Stand-in for the engine's asset types (Sprite, Material, Shader, Texture, Texture2D, RenderTexture, RuntimeAnimatorController): blank holders of their values.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Sprite : Object
	{
		public Bounds bounds { get; set; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public float GetFloat(string name)
		{
			float v;
			return floats.TryGetValue(name, out v) ? v : 0f;
		}

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
		}

		public Texture GetTexture(string name)
		{
			Texture t;
			return textures.TryGetValue(name, out t) ? t : null;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D()
		{
		}

		/// <summary>
		/// Only the size is stored, unlike Unity, which also allocates the texture's pixel data.
		/// </summary>
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class RenderTexture : Texture
	{
	}

	public class Shader : Object
	{
	}

	public class RuntimeAnimatorController : Object
	{
	}
}
