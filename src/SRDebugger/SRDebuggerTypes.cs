/*
 * Small debugger types: callbacks taking one bool, console and tab enums, a version constant and a
 * tab enable check.
 */
namespace SRDebugger
{
	public delegate void ActionCompleteCallback(bool success);

	public enum ConsoleAlignment : int
	{
		Top = 0,
		Bottom = 1,
	}

	public enum DefaultTabs : int
	{
		SystemInformation = 0,
		Options = 1,
		Console = 2,
		Profiler = 3,
		BugReporter = 4,
	}

	public static class VersionInfo
	{
		public const string Version = "1.6.2";
	}

	public delegate void VisibilityChangedDelegate(bool isVisible);
}

namespace SRDebugger.UI.Controls
{
	/// <summary>
	/// Receives the entered digits as a list of ints and whether the entry was cancelled.
	/// </summary>
	public delegate void PinEntryControlCallback(System.Collections.Generic.IList<int> result, bool didCancel);
}

namespace SRDebugger.UI.Other
{
	public interface IEnableTab
	{
		bool IsEnabled { get; }
	}
}
