// Stand-in for UnityEngine.Resources and TextAsset: text assets read from Engine.ResourcesPath, blank placeholders for other assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] data;

		public TextAsset() : this(string.Empty)
		{
		}

		public TextAsset(string text)
		{
			data = Encoding.UTF8.GetBytes(text ?? string.Empty);
		}

		internal TextAsset(byte[] bytes, string name)
		{
			data = bytes;
			this.name = name;
		}

		public string text
		{
			get
			{
				int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, skip, data.Length - skip);
			}
		}

		public byte[] bytes
		{
			get { return (byte[])data.Clone(); }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		private static readonly string[] textExtensions = { ".json", ".txt", ".bytes" };
		private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static void Forget()
		{
			cache.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			// One asset per path, whichever type it is asked as.
			Object found;
			if (cache.TryGetValue(path, out found) && found != null && systemTypeInstance.IsInstanceOfType(found))
			{
				return found;
			}
			found = Make(path, systemTypeInstance);
			if (found != null)
			{
				cache[path] = found;
			}
			return found;
		}

		private static string TextFile(string path)
		{
			foreach (string ext in textExtensions)
			{
				string file = Path.Combine(Engine.ResourcesPath, path + ext);
				if (File.Exists(file))
				{
					return file;
				}
			}
			return null;
		}

		private static Object Make(string path, Type type)
		{
			string assetName = path.Substring(path.LastIndexOf('/') + 1);
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = TextFile(path);
				if (file != null)
				{
					return new TextAsset(File.ReadAllBytes(file), assetName);
				}
				if (type == typeof(TextAsset))
				{
					return null;
				}
			}
			// A GameObject request always yields a new blank asset here, even when nothing exists
			// at the path, whereas Unity returns null.
			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				return Engine.NewAsset(assetName).gameObject;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract)
				{
					return null;
				}
				GameObject template = Engine.NewAsset(assetName).gameObject;
				return template.GetComponent(type) ?? template.AddComponent(type);
			}
			if (type.IsAbstract || type.IsInterface)
			{
				return null;
			}
			// Any other concrete type yields a fresh instance named after the path here, whereas
			// Unity returns null when no asset is at the path.
			try
			{
				Object asset = (Object)Activator.CreateInstance(type, true);
				asset.name = assetName;
				return asset;
			}
			catch (MissingMethodException)
			{
				return null;
			}
		}
	}
}
