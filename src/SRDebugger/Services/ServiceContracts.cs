/*
 * Service contracts for the debugger: bug reporting, debug camera, panel, trigger, docked console,
 * PIN entry, pinned UI, profiler and system information. They come with their callback delegates
 * and a per-frame profiler record. Work that finishes later reports back through delegates. A bug
 * report, for example, signals completion with a success flag and an error message, and can
 * optionally report progress as a float.
 */
using System.Collections.Generic;

namespace SRDebugger.Services
{
	public delegate void BugReportCompleteCallback(bool didSucceed, string errorMessage);

	public delegate void BugReportProgressCallback(float progress);

	public delegate void ConsoleUpdatedEventHandler(IConsoleService console);

	public delegate void PinEntryCompleteCallback(bool validPinEntered);

	public interface IBugReportService
	{
		void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler, BugReportProgressCallback progressCallback = null);
	}

	public interface IDebugCameraService
	{
		UnityEngine.Camera Camera { get; }
	}

	public interface IDebugPanelService
	{
		bool IsLoaded { get; }
		bool IsVisible { get; set; }
		/// <summary>
		/// Nullable, so ActiveTab can be without a value as well as name a tab.
		/// </summary>
		DefaultTabs? ActiveTab { get; }

		event System.Action<IDebugPanelService, bool> VisibilityChanged;

		void Unload();
		void OpenTab(DefaultTabs tab);
	}

	public interface IDebugTriggerService
	{
		bool IsEnabled { get; set; }
		PinAlignment Position { get; set; }
	}

	public interface IDockConsoleService
	{
		bool IsVisible { get; set; }
		bool IsExpanded { get; set; }
		ConsoleAlignment Alignment { get; set; }
	}

	public interface IPinEntryService
	{
		bool IsShowingKeypad { get; }

		void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool allowCancel = true);

		/// <summary>
		/// Same as the overload above apart from blockInput, which the attribute states is ignored;
		/// here allowCancel has no default and must be passed.
		/// </summary>
		[System.Obsolete("blockInput param is deprecated (and ignored), please use overload without it.")]
		void ShowPinEntry(IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool blockInput, bool allowCancel);
	}

	public interface IPinnedUIService
	{
		event System.Action<SRDebugger.Internal.OptionDefinition, bool> OptionPinStateChanged;

		bool IsProfilerPinned { get; set; }

		void Pin(SRDebugger.Internal.OptionDefinition option, int order = -1);
		void Unpin(SRDebugger.Internal.OptionDefinition option);
		void UnpinAll();
		bool HasPinned(SRDebugger.Internal.OptionDefinition option);
	}

	public interface IProfilerService
	{
		float AverageFrameTime { get; }
		float LastFrameTime { get; }
		CircularBuffer<ProfilerFrame> FrameBuffer { get; }
	}

	public interface ISystemInformationService
	{
		IEnumerable<string> GetCategories();
		IList<InfoEntry> GetInfo(string category);
		void Add(InfoEntry info, string category = "Default");
		/// <summary>
		/// Returns a dictionary keyed by strings at both levels; includePrivate defaults to false.
		/// </summary>
		Dictionary<string, Dictionary<string, object>> CreateReport(bool includePrivate = false);
	}

	/// <summary>
	/// Four timing values as doubles; being a struct, each frame read from the buffer is a copy.
	/// </summary>
	public struct ProfilerFrame
	{
		public double FrameTime;
		public double OtherTime;
		public double RenderTime;
		public double UpdateTime;
	}
}
