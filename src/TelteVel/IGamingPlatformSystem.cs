namespace TelteVel
{
	/// <summary>
	/// Basic interface of gaming platform interface. Provides methods to implementation lifecycle control
	/// </summary>
	public interface IGamingPlatformSystem
	{
		/// <summary>
		/// Inherited by the platform interface and every subsystem interface.
		/// </summary>
		void Initialize();
		void Shutdown();
		void FixedUpdate();
	}
}
