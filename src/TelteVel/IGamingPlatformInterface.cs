using System;
using UnityEngine;

namespace TelteVel
{
	/// <summary>
	/// Enum describes connection state of gaming platform
	/// </summary>
	public enum ConnectionState
	{
		/// <summary>
		/// Connected is 0, so a default ConnectionState reads as Connected, not Disconnected.
		/// </summary>
		Connected,
		Connecting,
		Disconnected,
	}

	/// <summary>
	/// Enum describes type of subsystem to feed Queen SDK with specific platform implementation
	/// </summary>
	public enum GamingPlatformSubsystemType
	{
		/// <summary>
		/// No explicit values, so reordering changes the numbers; avoid it wherever these are
		/// stored or compared.
		/// </summary>
		UserInformation,
		InAppPurchases,
		Achievements,
		Leaderboards,
		GameSaves,
	}

	/// <summary>
	/// Each platform must have its own type.
	/// Do not change values... they are used to compare with current platform type inside casino systems.
	/// </summary>
	public enum GamingPlatformType
	{
		/// <summary>
		/// None is 0, so an unset field means no platform. A new platform needs an unused number.
		/// </summary>
		None				= 0,
		Steam				= 1,
		Galaxy				= 2,
		GooglePlay			= 3,
		GameCenter			= 4,
		XboxOne				= 5,
		PlayStationNetwork	= 6,
	}


    /// <summary>
	/// Each gamiung platform must support this interface
	/// </summary>
	public interface IGamingPlatformInterface : IGamingPlatformSystem
	{
		/// <summary>
		/// This method informs about connection state changed
		/// </summary>
		event Action<ConnectionState> ConnectionStateChanged;
		
		/// <summary>
		/// Property returns true if platform was initialized
		/// </summary>
		bool Initialized { get; }
		
		GamingPlatformType GetPlatformType();
		
		/// <summary>
		/// Create sub systems to feed gaming platform interface
		/// </summary>
		void CreateSubsystems();
		
		/// <summary>
		/// Some plugin implementations create new instances of monoBehaviour objects during startgame. This method reparent created objects
		/// </summary>
		void ReparentObjectsCreatedByPlugins(Transform parent);
	}
}
