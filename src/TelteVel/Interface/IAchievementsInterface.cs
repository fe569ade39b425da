using System;
using System.Collections.Generic;

namespace TelteVel.Interface
{
	public enum AchievementState
	{
		/// <summary>
		/// Unlocked is 0, so a default AchievementState reads as Unlocked.
		/// </summary>
		Unlocked,
		Revealed,
		Hidden,
	}
	
	public enum AchievementType
	{
		/// <summary>
		/// Standard is 0, the value when no type is set.
		/// </summary>
		Standard,
		Incremental
	}

	/// <summary>
	/// This interface is implemented for each platform
	/// </summary>
	public interface IAchievementsInterface: IGamingPlatformSystem
	{
		/// <summary>
		/// This event informs about result of updateing achievement
		/// </summary>
		event Action<bool, string> UpdateAchievementResult;
		event Action< List<Achievement> > LoadAchievementsDescriptionsResult;

		bool AchivementsAreEnabled { get; }
		/// <summary>
		/// Settable at runtime, unlike AchivementsAreEnabled, which callers can only read.
		/// </summary>
		bool TemporaryDisableAchievements { get; set; }

		void RequestForAchievements();
		
		/// <summary>
		/// Sets an achievement to unlocked based on achievement id.
		/// </summary>
		void UnlockAchievement(string achievementId);
		
		/// <summary>
		/// Increments the achievement value by a specified number
		/// </summary>
		void IncrementAchievement(string achievementId, int value, int maxValue);

		/// <summary>
		/// UpdateBitStat.
		/// </summary>
		void UpdateBitStat( string name, bool value, int index, params KeyValuePair<string, int[]>[] achievements );

		/// <summary>
		/// Reset achievement
		/// </summary>
		void ResetAchievement( string achievementId );

		/// <summary>
		/// Resetting all achievements to their default state
		/// </summary>
		void ResetAllAchievements();

		/// <summary>
		/// Check for achievement completion.
		/// </summary>
		bool IsAchievementUnlocked( string achievementId );
		
		/// <summary>
		/// Display native UI of achievements. This method should be implemented on each platform.
		/// </summary>
		void ShowNativeAchievementUi();
	}
}
