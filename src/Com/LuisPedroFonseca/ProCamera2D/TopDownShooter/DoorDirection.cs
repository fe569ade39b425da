/*
 * Four door directions numbered 0 to 3: Left, Right, Up, Down.
 */
namespace Com.LuisPedroFonseca.ProCamera2D.TopDownShooter
{
	public enum DoorDirection : int
	{
		Left = 0,
		Right = 1,
		Up = 2,
		Down = 3,
	}
}
