// Stand-in for CodeStage.AdvancedFPSCounter: the counter settings and last readings ShowFPS uses; nothing is measured, so readings stay 0.
namespace CodeStage.AdvancedFPSCounter
{
	using CodeStage.AdvancedFPSCounter.CountersData;

	public class AFPSCounter
	{
		/// <summary>
		/// Never null here, unlike the real counter component, which is absent until added to a
		/// scene.
		/// </summary>
		public static AFPSCounter Instance { get; } = new AFPSCounter();

		public FPSCounterData fpsCounter { get; } = new FPSCounterData();

		public MemoryCounterData memoryCounter { get; } = new MemoryCounterData();
	}
}

namespace CodeStage.AdvancedFPSCounter.CountersData
{
	public class FPSCounterData
	{
		public float UpdateInterval { get; set; } = 0.5f;

		public int LastValue { get; set; }

		public int LastAverageValue { get; set; }
	}

	public class MemoryCounterData
	{
		public bool Precise { get; set; }

		public bool Allocated { get; set; }

		public bool MonoUsage { get; set; }

		public long LastAllocatedValue { get; set; }

		public long LastMonoValue { get; set; }

		public long LastTotalValue { get; set; }
	}
}
