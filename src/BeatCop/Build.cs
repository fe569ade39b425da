/*
 * Reads the major, minor and build counters from one-line text files, increments the build number,
 * and writes a generated Version.cs class holding the new version string, the counters and the
 * current local date. Windows32Pre runs this and then copies the Windows sound banks into
 * StreamingAssets. Windows32Post deletes those copies and writes the counters and the version
 * string back to disk. The static fields carry the values between the two calls, so Pre must run
 * before Post in the same editor session.
 */
using System;
using UnityEngine;
using System.IO;
using UnityEditor;

namespace BeatCop
{
	class Build
	{
		/// <summary>
		/// Each counter file is read only up to its first line, which must hold an integer.
		/// VERSIONSTRING_FILE is only written, after the build.
		/// </summary>
		static string BUILDNUMBER_FILE = "Assets/Build/Version/build.txt";
		static string MINORVERSION_FILE = "Assets/Build/Version/minor.txt";
		static string MAJORVERSION_FILE = "Assets/Build/Version/major.txt";
		static string VERSIONCS_FILE = "Assets/Build/Version/Version.cs";
		static string VERSIONSTRING_FILE = "Assets/Build/Version/version.txt";

		/// <summary>
		/// Set by UpdateBuildNumber and read later by Windows32Post, so they must survive between
		/// the pre-build and post-build calls.
		/// </summary>
		static int currentBuild;
		static int minorVersion;
		static int majorVersion;
		static string version;

		static void UpdateBuildNumber()
		{
			if (!File.Exists(BUILDNUMBER_FILE))
			{
				Debug.LogError("[Build] build.txt file error");
				return;
			}

			using (StreamReader input = new StreamReader(BUILDNUMBER_FILE))
			{
				// An empty file makes ReadLine return null, which Convert.ToInt32 turns into 0.
				// Non-numeric text throws a FormatException.
				currentBuild = Convert.ToInt32(input.ReadLine());
			}

			if (!File.Exists(MINORVERSION_FILE))
			{
				Debug.LogError("[Build] minor.txt file file error");
				return;
			}

			using (StreamReader input = new StreamReader(MINORVERSION_FILE))
			{
				minorVersion = Convert.ToInt32(input.ReadLine());
			}

			if (!File.Exists(MAJORVERSION_FILE))
			{
				Debug.LogError("[Build] major.txt file file error");
				return;
			}

			using (StreamReader input = new StreamReader(MAJORVERSION_FILE))
			{
				majorVersion = Convert.ToInt32(input.ReadLine());
			}

			Debug.Log("[Build] Current version loaded: " + majorVersion + "." + minorVersion + "." + currentBuild.ToString("D3"));

			// The increment comes after the log, so the log shows the previous version and
			// everything written afterwards uses the new one.
			++currentBuild;

			DateTime localDate = DateTime.Now;

			// "D3" zero-pads only the build part. Major 1, minor 2, build 7 gives "1.2.007"; build
			// 1234 gives "1.2.1234".
			version =  majorVersion.ToString() + "." + minorVersion.ToString() + "." + currentBuild.ToString("D3");

			using (StreamWriter output = new StreamWriter(VERSIONCS_FILE))
			{
				// The generated class puts the padded string in VersionString but the unpadded
				// integer in buildNumber. The date is formatted with the current culture.
				string versioncs = "namespace Build\n{\npublic static class Version\n{\n" + 
					"\tstatic public string VersionString\n\t{\n\t\tget\n\t\t{\n\t\t\t"
					+ "return \"" + version + "\";\n\t\t}\n\t}\n\t"
					+ "static public int majorVersion = " + majorVersion.ToString() +  ";\n\t"
					+ "static public int minorVersion = " + minorVersion.ToString() + ";\n\t"
					+ "static public int buildNumber = " + currentBuild.ToString() + ";\n\t"
					+ "static public string date = \"" + localDate.ToString() + "\";\n}\n}";
				output.Write(versioncs);
			}

			Debug.Log("[Build] Building version: " + version);
		}

		public static void Windows32Pre()
		{
            UpdateBuildNumber();

			// The overwrite flag is true, so leftover copies from an earlier build are replaced
			// instead of raising an IOException.
			File.Copy(@"BeatCopAudio/GeneratedSoundBanks/Windows/Init.bnk", @"Assets/StreamingAssets/SoundBanks/Windows/Init.bnk", true);
			File.Copy(@"BeatCopAudio/GeneratedSoundBanks/Windows/Soundbank.bnk", @"Assets/StreamingAssets/SoundBanks/Windows/Soundbank.bnk", true);
		}

		public static void Windows32Post(string buildPath)
		{

			// Removes the copies placed by Windows32Pre, so they exist only while the build runs.
			File.Delete("Assets/StreamingAssets/SoundBanks/Windows/Init.bnk");
			File.Delete("Assets/StreamingAssets/SoundBanks/Windows/Soundbank.bnk");

			// Only currentBuild differs from what was read. The major and minor files are
			// rewritten with the values loaded in Pre.
			using (StreamWriter output = new StreamWriter(MAJORVERSION_FILE))
			{
				output.Write(majorVersion);
			}
			using (StreamWriter output = new StreamWriter(MINORVERSION_FILE))
			{
				output.Write(minorVersion);
			}
			using (StreamWriter output = new StreamWriter(BUILDNUMBER_FILE))
			{
				output.Write(currentBuild);
			}
			using (StreamWriter output = new StreamWriter(VERSIONSTRING_FILE))
			{
				output.Write(version);
			}

			Debug.Log("[Build] Finished");
		}		
	}
}
