// Stand-in for Stan's Assets GooglePlayManager: achievements and leaderboard scores are kept for the run.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GPAchievementState
{
	STATE_UNLOCKED,
	STATE_REVEALED,
	STATE_HIDDEN,
}

public enum GPAchievementType
{
	TYPE_STANDARD,
	TYPE_INCREMENTAL,
}

public class GPAchievement
{
	public string Id { get; internal set; }
	public string Name { get; internal set; }
	public string Description { get; internal set; }
	public int CurrentSteps { get; internal set; }
	public int TotalSteps { get; internal set; }
	public GPAchievementType Type { get; internal set; }
	public GPAchievementState State { get; internal set; }
}

public class GooglePlayerTemplate
{
	public GooglePlayerTemplate(string playerId, string name)
	{
		this.playerId = playerId;
		this.name = name;
	}

	public string playerId { get; private set; }
	public string name { get; private set; }
}

public class GooglePlayManager : SA.Common.Pattern.Singleton<GooglePlayManager>
{
	public static event Action<GooglePlayResult> ActionAchievementsLoaded;
	public static event Action<GP_AchievementResult> ActionAchievementUpdated;
	public static event Action<GooglePlayResult> ActionScoreSubmited;

	private readonly List<GPAchievement> achievements = new List<GPAchievement>();
	private readonly Dictionary<string, long> scores = new Dictionary<string, long>();

	public GooglePlayerTemplate player { get; internal set; }

	public List<GPAchievement> Achievements
	{
		get { return achievements; }
	}

	public void LoadAchievements()
	{
		// Reports success at once without loading anything, unlike the plugin, which fetches
		// achievements from Google Play.
		if (ActionAchievementsLoaded != null)
		{
			ActionAchievementsLoaded(new GooglePlayResult(true));
		}
	}

	public void ShowAchievementsUI()
	{
		// Only logs a count here, unlike the plugin, which opens the native achievements screen.
		Debug.Log("[Google Play] Achievements UI: " + achievements.FindAll(a => a.State == GPAchievementState.STATE_UNLOCKED).Count + " unlocked");
	}

	public GPAchievement GetAchievement(string achievementId)
	{
		return GetOrAddAchievement(achievementId);
	}

	public void UnlockAchievementById(string achievementId)
	{
		GetOrAddAchievement(achievementId).State = GPAchievementState.STATE_UNLOCKED;
		Debug.Log("[Google Play] Achievement unlocked: " + achievementId);
		AchievementUpdated(achievementId);
	}

	public void IncrementAchievementById(string achievementId, int numsteps)
	{
		GPAchievement achievement = GetOrAddAchievement(achievementId);
		achievement.Type = GPAchievementType.TYPE_INCREMENTAL;
		achievement.CurrentSteps += numsteps;
		AchievementUpdated(achievementId);
	}

	public void ResetAchievement(string achievementId)
	{
		achievements.RemoveAll(a => a.Id == achievementId);
		AchievementUpdated(achievementId);
	}

	public void ResetAllAchievements()
	{
		achievements.Clear();
	}

	public void SubmitScoreById(string leaderboardId, long score)
	{
		// Keeps only a higher score, in memory, and always reports success, where the plugin
		// submits the score to Google Play's servers.
		if (score > GetPlayerScore(leaderboardId))
		{
			scores[leaderboardId] = score;
		}
		if (ActionScoreSubmited != null)
		{
			ActionScoreSubmited(new GooglePlayResult(true));
		}
	}

	public long GetPlayerScore(string leaderboardId)
	{
		long score;
		return scores.TryGetValue(leaderboardId, out score) ? score : 0;
	}

	public void ShowLeaderBoardsUI()
	{
		// Logs instead of opening the native leaderboards screen, as the plugin does.
		Debug.Log("[Google Play] Leaderboards UI: " + scores.Count + " leaderboards");
	}

	public void ShowLeaderBoardById(string leaderboardId)
	{
		Debug.Log("[Google Play] Leaderboard UI: " + leaderboardId + " score " + GetPlayerScore(leaderboardId));
	}

	private GPAchievement GetOrAddAchievement(string achievementId)
	{
		GPAchievement achievement = achievements.Find(a => a.Id == achievementId);
		if (achievement == null)
		{
			achievement = new GPAchievement { Id = achievementId, Name = achievementId, Description = string.Empty, State = GPAchievementState.STATE_REVEALED };
			achievements.Add(achievement);
		}
		return achievement;
	}

	private static void AchievementUpdated(string achievementId)
	{
		if (ActionAchievementUpdated != null)
		{
			ActionAchievementUpdated(new GP_AchievementResult(achievementId, true));
		}
	}
}
