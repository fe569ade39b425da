/*
 * A platform-neutral achievement record holding identity, text, step progress, type and state.
 */
namespace TelteVel.Interface
{
	public class Achievement
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int CurrentStep { get; set; }
		public int TotalSteps { get; set; }
		public AchievementType Type { get; set; }
		public AchievementState State { get; set; }
	}
}
