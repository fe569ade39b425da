/*
 * A save's descriptive metadata paired with its raw data bytes.
 */
namespace TelteVel.Interface
{
	public class GameSave
	{
		public GameSaveDescription SaveDescription { get; set; }
		public byte[] Data { get; set; }
	}
}
