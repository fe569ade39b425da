/*
 * Forwards the game's achievement requests to the plugin's GooglePlayManager singleton and turns
 * its replies into events. Game ids are mapped to store ids through GamingPlatformSettings before
 * each call, and store ids are mapped back to game ids for logging results. Initialize enables the
 * module and attaches handlers to the manager's static load and update events, which Shutdown
 * detaches. Until Initialize runs, and while TemporaryDisableAchievements is set, unlock, clear,
 * increment and reset requests are dropped. Requests return at once, and outcomes arrive later
 * through UpdateAchievementResult and LoadAchievementsDescriptionsResult.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelteVel.Interface;
using TelteVel.Utils;

namespace TelteVel.Implementations.GooglePlay
{
	/// <summary>
	/// Wrapper class for Google Play Services Achievement system. 
	/// Accomplishment can reward users for completing actions or reaching milestones.
	/// You can handle all operations related with user achievements invoked to the Google Play Service Platform.
	/// </summary>

	class GooglePlayAchievements : IAchievementsInterface, IGamingPlatformSystem
	{
		/// <summary>
		/// Raised for every update reply, with true and an empty message on success or false and
		/// the service message on failure; the achievement id is only logged, not passed to
		/// subscribers.
		/// </summary>
		public event System.Action<bool, string> UpdateAchievementResult;
	    /// <summary>
	    /// Carries the translated achievement list after each load reply.
	    /// </summary>
	    public event System.Action<List<Achievement>> LoadAchievementsDescriptionsResult;

	    #region Public properties

		/// <summary>
		/// Starts false and has a private setter that only Initialize uses, setting it to true, so
		/// no member here turns it off again.
		/// </summary>
		public bool AchivementsAreEnabled { get; private set; }


		/// <summary>
		/// Reset to false by Initialize; while true, the gated calls below return before reaching
		/// the service.
		/// </summary>
		public bool TemporaryDisableAchievements { get; set; }

		#endregion // Public properties


		#region Public methods

		/// <summary>
		/// The handlers go on static events of GooglePlayManager, so calling this twice without
		/// Shutdown in between would handle each reply twice.
		/// </summary>
		public void Initialize()
		{
			InitializeInternalVariables();
			RegisterCallbacks();
		}

		private void InitializeInternalVariables()
		{
			AchivementsAreEnabled = true;
			TemporaryDisableAchievements = false;
		}

		public void Shutdown()
		{
			UnregisterCallbacks();
		}

		public void FixedUpdate()
		{
			//do nothing
		}

		public void ShowNativeAchievementUi()
		{
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowAchievementsUI();
		}

		/// <summary>
		/// Only asks the service to load; the list arrives later through OnAchievmentsLoaded.
		/// </summary>
		public void RequestForAchievements()
		{
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.LoadAchievements();
		}

		public void UnlockAchievement(string achievementId)
		{
            // Unlike the other gated calls, a dropped unlock is logged at error level.
            if (TemporaryDisableAchievements || !AchivementsAreEnabled)
			{
				Debug.LogError("cos bylo nei tak");
				return;
			}

			string googlePlayAchievementId = ConvertGameIdToGooglePlayId(achievementId);
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.UnlockAchievementById(googlePlayAchievementId);
			Debug.LogError(googlePlayAchievementId+" "+achievementId);
		}

		/// <summary>
		/// Uses the same service reset call as ResetAchievement.
		/// </summary>
		public void ClearAchievement(string achievementId)
		{
			if (TemporaryDisableAchievements || !AchivementsAreEnabled)
			{
				return;
			}

			string googlePlayAchievementId = ConvertGameIdToGooglePlayId(achievementId);
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ResetAchievement(googlePlayAchievementId);
		}

		public void IncrementAchievement(string achievementId, int value, int maxValue)
		{
			if (TemporaryDisableAchievements || !AchivementsAreEnabled)
			{
				return;
			}

			// The value is clamped into 0..maxValue before it is sent; for example, value 12 with
			// maxValue 10 sends 10, and -3 sends 0.
			value = Mathf.Clamp(value, 0, maxValue);

			string googlePlayAchievementId = ConvertGameIdToGooglePlayId(achievementId);
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.IncrementAchievementById(googlePlayAchievementId, value);
		}

		public void ResetAchievement(string achievementId)
		{
			if (TemporaryDisableAchievements || !AchivementsAreEnabled)
			{
				return;
			}

			string googlePlayAchievementId = ConvertGameIdToGooglePlayId(achievementId);
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ResetAchievement(googlePlayAchievementId);
		}

		public void ResetAllAchievements()
		{
			if (TemporaryDisableAchievements || !AchivementsAreEnabled)
			{
				return;
			}

            SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ResetAllAchievements();
		}

		/// <summary>
		/// Not gated by the enable flags. An achievement the service has not loaded is reported as
		/// not unlocked.
		/// </summary>
		public bool IsAchievementUnlocked(string achievementId)
		{
		    string googlePlayAchievementId = ConvertGameIdToGooglePlayId(achievementId);
			GPAchievement gpAchievement = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetAchievement(googlePlayAchievementId);

			return gpAchievement != null && gpAchievement.State == GPAchievementState.STATE_UNLOCKED;
		}

		#endregion // Public methods


		#region Implementation of IAchievementsInterface

		/// <summary>
		/// Builds the list from the service's cached achievements, sized up front to their count;
		/// one untranslatable entry throws and aborts the whole list.
		/// </summary>
		private List<Achievement> GetAchievements()
		{
			int achivmentsCount = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.Achievements.Count;
			List<Achievement> returnedAchivements = new List<Achievement>(achivmentsCount);

			foreach (GPAchievement googlePlayAchievement in SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.Achievements)
			{
				Achievement achievement = TranslateAchievement(googlePlayAchievement);
				returnedAchivements.Add(achievement);
			}

			return returnedAchivements;
		}

		private static Achievement TranslateAchievement(GPAchievement googlePlayAchievement)
		{
			Achievement achievement = new Achievement
										  {
											  Id = googlePlayAchievement.Id,
											  Name = googlePlayAchievement.Name,
											  Description = googlePlayAchievement.Description,
											  CurrentStep = googlePlayAchievement.CurrentSteps,
											  TotalSteps = googlePlayAchievement.TotalSteps
										  };

			switch (googlePlayAchievement.Type)
			{
				case GPAchievementType.TYPE_STANDARD:
					achievement.Type = AchievementType.Standard;
					break;

				case GPAchievementType.TYPE_INCREMENTAL:
					achievement.Type = AchievementType.Incremental;
					break;

				// Any other type throws ArgumentOutOfRangeException, which propagates out of
				// GetAchievements and the load handler.
				default:
					throw new ArgumentOutOfRangeException();
			}


			switch (googlePlayAchievement.State)
			{
				case GPAchievementState.STATE_UNLOCKED:
					achievement.State = AchievementState.Unlocked;
					break;

				case GPAchievementState.STATE_REVEALED:
					achievement.State = AchievementState.Revealed;
					break;

				case GPAchievementState.STATE_HIDDEN:
					achievement.State = AchievementState.Hidden;
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			return achievement;
		}

		#endregion // Implementation of IAchievementsInterface


		#region Callbacks stuff

		private void RegisterCallbacks()
		{
            GooglePlayManager.ActionAchievementsLoaded += OnAchievmentsLoaded;
			GooglePlayManager.ActionAchievementUpdated += OnAchievmentsUpdated;
		}

        private void UnregisterCallbacks()
		{
			GooglePlayManager.ActionAchievementsLoaded -= OnAchievmentsLoaded;
			GooglePlayManager.ActionAchievementUpdated -= OnAchievmentsUpdated;
		}

		private void OnAchievmentsLoaded(GooglePlayResult result)
		{
			if (result.IsSucceeded)
			{
				GamingPlatformLogger.Log("Achievements are correct loaded from the Google PLay Service.");
			}
			else
			{
				GamingPlatformLogger.LogError(string.Format("Achievements cannot be loaded from the Google PLay Service. {0}", result.Message));
			}

			// The list is built only when there is a subscriber and is delivered even after a
			// failed load, so it then reflects whatever the service already held.
			if (LoadAchievementsDescriptionsResult != null)
			{
			    List<Achievement> achievements = GetAchievements();

                LoadAchievementsDescriptionsResult(achievements);
			}

		}

		private void OnAchievmentsUpdated(GP_AchievementResult result)
		{
		    // The reverse lookup only feeds the log text.
		    string achievementGameId = ConvertGooglePlayIdToGameId(result.achievementId);

			if (result.IsSucceeded)
			{
				GamingPlatformLogger.Log(string.Format("Achievement {0} was updated successfully.", achievementGameId));

				if (UpdateAchievementResult != null)
				{
					UpdateAchievementResult(true, string.Empty);
				}
			}
			else
			{
				GamingPlatformLogger.Log(string.Format("Achievement {0} was not updated. {1}", achievementGameId, result.Message));

				if (UpdateAchievementResult != null)
				{
					UpdateAchievementResult(false, result.Message);
				}
			}
		}

		#endregion // Callbacks stuff

		#region Private methods

		/// <summary>
		/// The lookup's return value is ignored; the result is whatever GetAchievementStoreValue
		/// writes to its out parameter, because an out argument's starting value is never read.
		/// </summary>
		private string ConvertGameIdToGooglePlayId(string achievementId)
		{
			string gpAchievementId = string.Empty;
			GamingPlatformSettings.Instance.GetAchievementStoreValue(achievementId, out gpAchievementId);
			return gpAchievementId;
		}

		/// <summary>
		/// Same pattern as ConvertGameIdToGooglePlayId, in the store-to-game direction.
		/// </summary>
		private string ConvertGooglePlayIdToGameId(string achievementGooglePlayId)
		{
			string achievementId = string.Empty;
			GamingPlatformSettings.Instance.GetAchievementGameKey(achievementGooglePlayId, out achievementId);
			return achievementId;
		}

		#endregion
        public void UpdateBitStat(string name, bool value, int index, params KeyValuePair<string,int[]>[] achievements)
        {

        }
    }

}
