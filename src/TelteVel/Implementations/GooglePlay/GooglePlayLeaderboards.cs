/*
 * Bridges leaderboards to the plugin's GooglePlayManager. Score results come back through its
 * ActionScoreSubmited event, which Initialize subscribes to once and Shutdown drops, and are
 * passed on as SubmitScoreResult.
 */
using System;
using TelteVel.Interface;

namespace TelteVel.Implementations.GooglePlay
{
	class GooglePlayLeaderboards : ILeaderboardInterface
	{
		public event Action<Leaderboard> RequestedLeaderboard;
		public event Action<bool, string> SubmitScoreResult;

		public void Initialize()
		{
			GooglePlayManager.ActionScoreSubmited -= OnScoreSubmited;
			GooglePlayManager.ActionScoreSubmited += OnScoreSubmited;
		}

		public void Shutdown()
		{
			GooglePlayManager.ActionScoreSubmited -= OnScoreSubmited;
		}

		public void FixedUpdate()
		{
		}

		public void RequestForLeaderboards(string leaderboardType, LeaderboardColectionType collectionType, LeaderboardTimeSpan timeSpan)
		{
			// Answers at once from the manager's stored player score; the collection type and time
			// span are not used.
			if (RequestedLeaderboard != null)
			{
				RequestedLeaderboard(new Leaderboard
				{
					Id = leaderboardType,
					PlayerScore = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetPlayerScore(leaderboardType)
				});
			}
		}

		public void SubmitScore(string leaderboardType, int score, bool delta = false)
		{
			GooglePlayManager manager = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance;
			// With delta set, the score is added to the stored one; for example, a stored 120 and
			// a score of 30 submit 150.
			manager.SubmitScoreById(leaderboardType, delta ? manager.GetPlayerScore(leaderboardType) + score : score);
		}

		public void ShowNativeAllLeaderboardsUi()
		{
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowLeaderBoardsUI();
		}

		public void ShowNativeLeaderboradUi(string leaderboardType)
		{
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowLeaderBoardById(leaderboardType);
		}

		private void OnScoreSubmited(GooglePlayResult result)
		{
			if (SubmitScoreResult != null)
			{
				SubmitScoreResult(result.IsSucceeded, result.Message);
			}
		}
	}
}
