namespace TelteVel.Utils
{
	public class GamingPlatformSettings
	{
		private static GamingPlatformSettings instance;

		public static GamingPlatformSettings Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GamingPlatformSettings();
				}
				return instance;
			}
		}

		// The game's achievement names are already the store ids (see BCAchievements), so each key maps to itself.
		public void GetAchievementStoreValue(string gameKey, out string storeValue)
		{
			storeValue = gameKey;
		}

		public void GetAchievementGameKey(string storeValue, out string gameKey)
		{
			gameKey = storeValue;
		}
	}
}
