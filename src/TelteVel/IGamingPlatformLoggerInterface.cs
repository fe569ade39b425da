namespace TelteVel
{
	/// <summary>
	/// Internal interface for Queen debug logger
	/// </summary>
	internal interface IGamingPlatformLoggerInterface
	{
		/// <summary>
		/// Internal, so only this assembly can log through it.
		/// </summary>
		void Log( string text );
		void LogError( string text );
	}
}
