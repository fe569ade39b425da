// Stand-in for UnityEngine.SceneManagement: LoadScene builds the scene's root object from Engine.SceneComponents, then sceneLoaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		private readonly string sceneName;
		private readonly int index;

		internal Scene(string name, int buildIndex)
		{
			sceneName = name;
			index = buildIndex;
		}

		public string name
		{
			get { return sceneName ?? string.Empty; }
		}

		public int buildIndex
		{
			get { return sceneName == null ? -1 : index; }
		}

		public bool isLoaded
		{
			get { return sceneName != null; }
		}
	}

	public static class SceneManager
	{
		private static readonly List<string> known = new List<string>();
		private static Scene active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene()
		{
			return active;
		}

		public static void LoadScene(string sceneName)
		{
			Engine.RequestScene(sceneName);
		}

		internal static void MakeActive(string sceneName)
		{
			if (!known.Contains(sceneName))
			{
				known.Add(sceneName);
			}
			// The build index here is the order in which scenes were first loaded, not the scene's
			// position in Unity's build settings.
			active = new Scene(sceneName, known.IndexOf(sceneName));
		}

		internal static void RaiseLoaded()
		{
			Action<Scene, LoadSceneMode> handlers = sceneLoaded;
			if (handlers == null)
			{
				return;
			}
			foreach (Action<Scene, LoadSceneMode> h in handlers.GetInvocationList())
			{
				try
				{
					h(active, LoadSceneMode.Single);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		internal static void Reset()
		{
			sceneLoaded = null;
			known.Clear();
			active = default(Scene);
		}
	}
}
