// Stand-in for Facebook.MiniJSON: the namespace only, for a `using` with no member use.
namespace Facebook.MiniJSON
{
	internal static class MiniJSONPlaceholder
	{
	}
}
