namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// The restart message: ID is the 4-byte message id that AtRestart.ToBytes writes.
	/// </summary>
	public class AtRestartReader
	{
		public const uint ID = 0x00000001;
	}
}
