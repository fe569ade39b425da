// Stand-in for Stan's Assets SA.Android.App and SA.Android.Graphics: the namespaces only, for `using` lines with no member use.
namespace SA.Android.App
{
	internal static class AppPlaceholder
	{
	}
}

namespace SA.Android.Graphics
{
	internal static class GraphicsPlaceholder
	{
	}
}
