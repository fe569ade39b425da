/*
 * A leaderboard's id together with the current player's score on it.
 */
namespace TelteVel.Interface
{
	public class Leaderboard
	{
		public string Id { get; set; }
		public long PlayerScore { get; set; }
	}
}
