/*
 * Reads the signed-in player's id and name from the plugin's GooglePlayManager and gives empty
 * strings before a player is set; its lifecycle methods do nothing.
 */
using TelteVel.Interface;

namespace TelteVel.Implementations.GooglePlay
{
	class GooglePlayUserInformation : IUserInformationInterface
	{
		public void Initialize()
		{
		}

		public void Shutdown()
		{
		}

		public void FixedUpdate()
		{
		}

		public string GetUserId()
		{
			GooglePlayerTemplate player = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player;
			return player == null ? string.Empty : player.playerId;
		}

		public string GetUserName()
		{
			GooglePlayerTemplate player = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player;
			return player == null ? string.Empty : player.name;
		}
	}
}
