namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// Data that packs itself into the fixed byte block sent to the controller.
	/// </summary>
	public interface IByteData
	{
		byte[] ToBytes();
	}
}
