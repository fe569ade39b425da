/*
 * Descriptive fields of a game save, plus last-modified and played-time values.
 */
namespace TelteVel.Interface
{
	public class GameSaveDescription
	{
		public string Title { get; set; }
		public string TextDescription { get; set; }
		public string CoverImageUrl { get; set; }
		public long LastModifiedTimestamp { get; set; }
		public long TotalPlayedTime { get; set; }
	}
}
