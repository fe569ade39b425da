using System;
using System.Collections.Generic;
using TelteVel.Implementations.GooglePlay;
using TelteVel.Utils;

namespace TelteVel
{
	/// <summary>
	/// Manager class for the gaming platform services. 
	/// It is implemented as singleton that is persist during all game. 
	/// You can access to this class at any time by use Instance property.
	/// </summary>
	public class GamingPlatformManager : LanleTix.Singleton<GamingPlatformManager>
	{
		public bool autoInit = false;
		private IGamingPlatformInterfaceWithSubsystems internalImplementation;

		public event Action<ConnectionState> ConnectionStateChanged;


		#region Public fields

		public static TelteVel.Interface.IAchievementsInterface Achievements
		{
			// Every static accessor goes through Me.internalImplementation, which Init assigns;
			// reading these before the singleton has run Init fails.
			get { return Me.internalImplementation.Achievements; }
		}

		public static TelteVel.Interface.IUserInformationInterface UserInformation
		{
			get { return Me.internalImplementation.UserInformation; }
		}

		public static TelteVel.Interface.ILeaderboardInterface Leaderboards
		{
			get { return Me.internalImplementation.Leaderboards; }
		}

		public static TelteVel.Interface.IInAppPurchasesInterface InAppPurchases
		{
			get { return Me.internalImplementation.InAppPurchases; }
		}

		public static TelteVel.Interface.IGameSavesInterface GameSaves
		{
			get { return Me.internalImplementation.GameSaves; }
		}

		/// <summary>
		/// Reports the implementation's own state, so it stays false until ManuallyInit runs, even
		/// though the implementation object exists after Init.
		/// </summary>
		public static bool Initialized
		{
			get { return Me.internalImplementation.Initialized; }
		}

		public IGamingPlatformInterfaceWithSubsystems InternalImplementation
		{
			get { return internalImplementation; }
		}

		#endregion // Public fields


		#region Public methods

		public static GamingPlatformType GetPlatformType()
		{
			// Returns None until initialization completes, so callers can ask for the platform
			// type without touching the implementation first.
			return Initialized ? Me.internalImplementation.GetPlatformType() : GamingPlatformType.None;
		}

		#endregion // Public methods


		#region Singleton interface

		protected override void Init()
		{
			internalImplementation = CreateInternalImplementation();

			if (autoInit)
			{
				ManuallyInit();
			}
		}

		/// <summary>
		/// Callbacks are registered before Initialize so a connection state change raised during
		/// initialization is still forwarded.
		/// </summary>
		public void ManuallyInit()
		{
			RegisterCallbacks();
			Me.internalImplementation.Initialize();
			Me.internalImplementation.ReparentObjectsCreatedByPlugins(this.transform);
		}

		public void SingletonClean()
		{
		}

		/// <summary>
		/// Per-tick work is skipped until the implementation reports itself initialized.
		/// </summary>
		void FixedUpdate()
		{
			if (!Initialized)
			{
				return;
			}

			Me.internalImplementation.FixedUpdate();
		}

        protected override void SingletonClose()
		{
			// Only the live instance tears down, so a duplicate singleton does not shut down or unsubscribe;
			// the store starts before sign-in, so one that never ran ManuallyInit shuts it down too.
			if (this != Me)
			{
				return;
			}

			Me.internalImplementation.Shutdown();
			UnregisterCallbacks();
		}

		private static IGamingPlatformInterfaceWithSubsystems CreateInternalImplementation()
		{
			return new GooglePlayGamingPlatform();
		}

		#endregion // Singleton interface


		#region Global scene objects

		/// <summary>
		/// Lets non-MonoBehaviour subsystems run coroutines on the persistent singleton, so they
		/// keep running across scene changes.
		/// </summary>
		public static void StartChildCoroutine(System.Collections.IEnumerator coroutineMethod)
		{
		    Me.StartCoroutine(coroutineMethod);
		}

		#endregion // Global scene objects


		#region Callbacks

		private void RegisterCallbacks()
		{
			 internalImplementation.ConnectionStateChanged += OnConnectionStateChanged;
		}

		private void UnregisterCallbacks()
		{
			 internalImplementation.ConnectionStateChanged -= OnConnectionStateChanged;
		}

		private void OnConnectionStateChanged(ConnectionState state)
		{
			if (ConnectionStateChanged != null)
			{
				ConnectionStateChanged(state);
			}
		}

		#endregion // Callbacks
	}

}
