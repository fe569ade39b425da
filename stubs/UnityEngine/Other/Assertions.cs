// Stand-in for UnityEngine.Assertions: the namespace only, for a `using` with no member use.
namespace UnityEngine.Assertions
{
	internal static class AssertionsPlaceholder
	{
	}
}
