// Stand-in for BehaviorDesigner namespaces that the code only names in `using` lines.
namespace BehaviorDesigner
{
	internal static class BehaviorDesignerPlaceholder
	{
	}
}

namespace BehaviorDesigner.Runtime.Tasks.Unity.UnityTime
{
	internal static class UnityTimePlaceholder
	{
	}
}
