// Stand-in for UnityEngine.PlayerPrefs: int/float/string values kept in <DataPath>/PlayerPrefs.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		private static Store store;
		private static string loadedFrom;

		private static string FilePath
		{
			get { return Path.Combine(Engine.DataPath, "PlayerPrefs.json"); }
		}

		private static Store Data
		{
			get
			{
				string path = FilePath;
				if (store == null || loadedFrom != path)
				{
					store = null;
					if (File.Exists(path))
					{
						try
						{
							store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
						}
						catch (JsonException e)
						{
							Debug.LogWarning("[PlayerPrefs] Could not read " + path + ": " + e.Message);
						}
					}
					store = store ?? new Store();
					loadedFrom = path;
				}
				return store;
			}
		}

		internal static void Forget()
		{
			store = null;
			loadedFrom = null;
		}

		private static void Remove(string key)
		{
			Data.ints.Remove(key);
			Data.floats.Remove(key);
			Data.strings.Remove(key);
		}

		/// <summary>
		/// Every Set and Delete writes the file at once in this stub, whereas Unity keeps changes
		/// in memory until Save is called or the application quits.
		/// </summary>
		public static void SetInt(string key, int value)
		{
			Remove(key);
			Data.ints[key] = value;
			Save();
		}

		public static void SetFloat(string key, float value)
		{
			Remove(key);
			Data.floats[key] = value;
			Save();
		}

		public static void SetString(string key, string value)
		{
			Remove(key);
			Data.strings[key] = value ?? string.Empty;
			Save();
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			int v;
			return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			float v;
			return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string v;
			return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			store = new Store();
			loadedFrom = FilePath;
			Save();
		}

		public static void Save()
		{
			Store data = Data;
			Directory.CreateDirectory(Engine.DataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(data, Formatting.Indented));
		}
	}
}
