// Stand-in for SRDebugger: SRDebug.Instance and the types the service contracts in src name; no debug panel exists.
using SRDebugger.Services;

public static class SRDebug
{
	public static IDebugService Instance { get; } = new DebugService();

	private class DebugService : IDebugService
	{
		public bool IsTriggerEnabled { get; set; }
	}
}

namespace SRDebugger
{
	public enum PinAlignment
	{
	}

	public class InfoEntry
	{
	}

	public class CircularBuffer<T>
	{
	}
}

namespace SRDebugger.Services
{
	public interface IDebugService
	{
		bool IsTriggerEnabled { get; set; }
	}

	public interface IConsoleService
	{
	}

	public class BugReport
	{
	}
}

namespace SRDebugger.Internal
{
	public class OptionDefinition
	{
	}
}
