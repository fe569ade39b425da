namespace TelteVel.Interface
{	
	/// <summary>
	/// Implement this interface to get user data
	/// </summary>
	public interface IUserInformationInterface: IGamingPlatformSystem
	{
		/// <summary>
		/// IDs are strings, so any platform ID type must be converted to text.
		/// </summary>
		string GetUserId();
		string GetUserName();
	}
}
