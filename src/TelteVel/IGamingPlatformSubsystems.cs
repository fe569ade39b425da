using TelteVel.Interface;

namespace TelteVel
{
	/// <summary>
	/// Provide interface access to gaming platform subsystems
	/// </summary>
	public interface IGamingPlatformSubsystems
	{
		/// <summary>
		/// Get-only, so callers cannot swap a subsystem through this interface.
		/// </summary>
		IAchievementsInterface Achievements { get; }
		IUserInformationInterface UserInformation { get; }
		ILeaderboardInterface Leaderboards { get; }
		IInAppPurchasesInterface InAppPurchases { get; }
        IGameSavesInterface GameSaves { get; }
	}
}
