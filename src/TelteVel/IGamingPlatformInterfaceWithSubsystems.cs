/*
 * Joins the platform and subsystems interfaces into one type.
 */
namespace TelteVel
{
	public interface IGamingPlatformInterfaceWithSubsystems : IGamingPlatformInterface, IGamingPlatformSubsystems
	{
	}
}
