// Stand-in for UnityEditor: the namespace only, for a `using` with no member use.
namespace UnityEditor
{
	internal static class UnityEditorPlaceholder
	{
	}
}
