// The class the editor build script (BeatCop/Build.cs) writes to Assets/Build/Version/Version.cs,
// in namespace Build where the game reads it as Build.Version.
namespace Build
{
	public static class Version
	{
		static public string VersionString
		{
			get
			{
				return "1.0.000";
			}
		}
	}
}
