// Stand-in for the VibrationSystem haptics helper: the setting is kept; this machine has no vibrator, so nothing vibrates.
namespace VibrationSystem
{
	public enum VibrationType
	{
		Fast_Pop,
		Success,
		Penalty,
		ShortPulseWeak,
		DrawRadio,
		Minor,
	}

	public static class VibrationManager
	{
		public static bool VibrationOn { get; set; } = true;

		public static bool HasVibrator()
		{
			return false;
		}

		public static void Vibrate(VibrationType type)
		{
		}
	}
}
