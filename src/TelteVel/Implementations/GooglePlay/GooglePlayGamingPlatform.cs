/*
 * Drives the Google Play platform. CreateSubsystems builds the five subsystems once and starts
 * billing right away; Initialize then subscribes to connection changes and asks the plugin to
 * connect. Only the first reported connection initializes achievements, user information,
 * leaderboards and saves and sets Initialized. Every state change is passed on through
 * ConnectionStateChanged: connecting and connected map across, and any other state is reported as
 * disconnected. Shutdown shuts the four signed-in subsystems only if they were initialized, and
 * billing whenever it exists; FixedUpdate needs CreateSubsystems to have run.
 */
using System;
using UnityEngine;
using TelteVel.Interface;
using TelteVel.Utils;

namespace TelteVel.Implementations.GooglePlay
{
	public class GooglePlayGamingPlatform : IGamingPlatformInterfaceWithSubsystems
	{
		public event Action<ConnectionState> ConnectionStateChanged;

		private GooglePlayAchievements achievements;
		private GooglePlayUserInformation userInformation;
		private GooglePlayLeaderboards leaderboards;
		private GooglePlayInAppPurchases inAppPurchases;
		private GooglePlayGameSaves gameSaves;

		public IAchievementsInterface Achievements
		{
			get { return achievements; }
		}

		public IUserInformationInterface UserInformation
		{
			get { return userInformation; }
		}

		public ILeaderboardInterface Leaderboards
		{
			get { return leaderboards; }
		}

		public IInAppPurchasesInterface InAppPurchases
		{
			get { return inAppPurchases; }
		}

		public IGameSavesInterface GameSaves
		{
			get { return gameSaves; }
		}

		public bool Initialized { get; private set; }

		public GamingPlatformType GetPlatformType()
		{
			return GamingPlatformType.GooglePlay;
		}

		// Billing needs no sign-in, so purchases start here, before the player is asked to sign in.
		public void CreateSubsystems()
		{
			// The purchases subsystem is made last, so its presence shows that all five exist and
			// repeat calls do nothing.
			if (inAppPurchases != null)
			{
				return;
			}
			achievements = new GooglePlayAchievements();
			userInformation = new GooglePlayUserInformation();
			leaderboards = new GooglePlayLeaderboards();
			gameSaves = new GooglePlayGameSaves();
			inAppPurchases = new GooglePlayInAppPurchases();
			GamingPlatformLogger.Log("Subsystems created.");
			inAppPurchases.Initialize();
		}

		public void Initialize()
		{
			CreateSubsystems();
			// Removing first keeps repeated Initialize calls from subscribing the handler twice.
			GooglePlayConnection.ActionConnectionStateChanged -= OnConnectionStateChanged;
			GooglePlayConnection.ActionConnectionStateChanged += OnConnectionStateChanged;
			SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
		}

		public void Shutdown()
		{
			GooglePlayConnection.ActionConnectionStateChanged -= OnConnectionStateChanged;
			if (Initialized)
			{
				achievements.Shutdown();
				userInformation.Shutdown();
				leaderboards.Shutdown();
				gameSaves.Shutdown();
			}
			if (inAppPurchases != null)
			{
				inAppPurchases.Shutdown();
			}
		}

		public void FixedUpdate()
		{
			achievements.FixedUpdate();
			userInformation.FixedUpdate();
			leaderboards.FixedUpdate();
			inAppPurchases.FixedUpdate();
			gameSaves.FixedUpdate();
		}

		// The plugin stand-ins are plain objects, not scene objects, so nothing needs a new parent.
		public void ReparentObjectsCreatedByPlugins(Transform parent)
		{
		}

		private void OnConnectionStateChanged(GPConnectionState state)
		{
			switch (state)
			{
				case GPConnectionState.STATE_CONNECTING:
					RaiseConnectionStateChanged(ConnectionState.Connecting);
					break;

				case GPConnectionState.STATE_CONNECTED:
					// A reconnection raises Connected again but skips the setup.
					if (!Initialized)
					{
						achievements.Initialize();
						userInformation.Initialize();
						leaderboards.Initialize();
						gameSaves.Initialize();
						Initialized = true;
						GamingPlatformLogger.Log("Signed in as " + userInformation.GetUserName() + ".");
					}
					RaiseConnectionStateChanged(ConnectionState.Connected);
					break;

				default:
					RaiseConnectionStateChanged(ConnectionState.Disconnected);
					break;
			}
		}

		private void RaiseConnectionStateChanged(ConnectionState state)
		{
			if (ConnectionStateChanged != null)
			{
				ConnectionStateChanged(state);
			}
		}
	}
}
