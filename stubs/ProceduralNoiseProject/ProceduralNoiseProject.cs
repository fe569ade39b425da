// Stand-in for ProceduralNoiseProject: the namespace only, for a `using` with no member use.
namespace ProceduralNoiseProject
{
	internal static class ProceduralNoiseProjectPlaceholder
	{
	}
}
