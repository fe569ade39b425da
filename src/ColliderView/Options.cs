/*
 * Flags enum: None is 0, and NoDepthTest sets the lowest bit.
 */
namespace ColliderView
{
	[System.Flags]
	public enum Options : int
	{
		None = 0,
		NoDepthTest = 1,
	}
}
