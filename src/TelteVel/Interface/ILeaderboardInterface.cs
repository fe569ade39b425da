using System;

namespace TelteVel.Interface
{
	/// <summary>
	/// Global is 0, the default collection type.
	/// </summary>
	public enum LeaderboardColectionType
	{
		Global,
		Friends,
	}
	
	/// <summary>
	/// AllTime is 0, the default time span.
	/// </summary>
	public enum LeaderboardTimeSpan
	{
		AllTime,
		Week,
		Today,
	}

	/// <summary>
	/// This interface is implemented for each platform
	/// </summary>
	public interface ILeaderboardInterface: IGamingPlatformSystem
	{
		event Action<Leaderboard> RequestedLeaderboard;
		event Action<bool, string> SubmitScoreResult;


		/// <summary>
		/// Start the process of fetching a leaderboard by passing the leaderboard name and timespan.
		/// </summary>
		void RequestForLeaderboards(string leaderboardType, LeaderboardColectionType collectionType, LeaderboardTimeSpan timeSpan);
		/// <summary>
		/// delta is optional and false unless passed.
		/// </summary>
		void SubmitScore(string leaderboardType, int score, bool delta = false);
		void ShowNativeAllLeaderboardsUi();
		void ShowNativeLeaderboradUi(string leaderboardType);
	}
}
