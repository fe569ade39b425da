// Stand-in for UnityEngine.Application: data folder from Engine.DataPath, a desktop platform, Quit sets Engine.QuitRequested.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17,
		PS4 = 25,
		XboxOne = 27,
		Switch = 32
	}

	public enum SystemLanguage
	{
		Chinese = 6,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Polish = 29,
		Portuguese = 30,
		Russian = 32,
		Spanish = 34,
		Unknown = 42
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Engine.DataPath);
				return Engine.DataPath;
			}
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
		}

		public static RuntimePlatform platform
		{
			get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isMobilePlatform
		{
			get { return false; }
		}

		public static string version
		{
			get { return "1.0"; }
		}

		/// <summary>
		/// Always English here, unlike Unity, which reports the operating system's language.
		/// </summary>
		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static void Quit()
		{
			Engine.RequestQuit();
		}

		/// <summary>
		/// Only logs the address, unlike Unity, which opens it with the system's browser or
		/// handler.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("[Application] OpenURL " + url);
		}
	}
}
