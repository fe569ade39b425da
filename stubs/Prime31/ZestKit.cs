// Stand-in for Prime31.ZestKit: the namespace only, for a `using` with no member use.
namespace Prime31.ZestKit
{
	internal static class ZestKitPlaceholder
	{
	}
}
