/*
 * Holds a controller configuration's values as plain properties that check nothing. The five file
 * names are stored as Encoding.Unicode (UTF-16) bytes in protected fields, which code deriving
 * from this class can reach directly. Each getter decodes those bytes again, so a value read back
 * is a new string.
 */
using System;
using System.Text;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// The values of a controller's configuration. The file names are kept as Unicode bytes, the
	/// form of their 256-byte slots in ControlConfigData.ToBytes.
	/// </summary>
	public class ControlConfigReader
	{
		/// <summary>
		/// Each starts empty, so its getter returns "" before any set. Each character takes two
		/// bytes, e.g. "a.ctb" becomes 10 bytes, and setting null throws in GetBytes.
		/// </summary>
		protected byte[] m_byteCorrFile1 = new byte[0];
		protected byte[] m_byteCorrFile2 = new byte[0];
		protected byte[] m_byteLaserFile = new byte[0];
		protected byte[] m_byteLensFile = new byte[0];
		protected byte[] m_byteUserFile = new byte[0];

		public string Type { get { return "ControlConfigData"; } }
		public string Version { get { return "1.0"; } }
		public string ServerName { get; set; } = "";
		public int CardType { get; set; }

		public string CorrFile1
		{
			get { return Encoding.Unicode.GetString(m_byteCorrFile1); }
			set { m_byteCorrFile1 = Encoding.Unicode.GetBytes(value); }
		}
		public string CorrFile2
		{
			get { return Encoding.Unicode.GetString(m_byteCorrFile2); }
			set { m_byteCorrFile2 = Encoding.Unicode.GetBytes(value); }
		}
		public string LaserFile
		{
			get { return Encoding.Unicode.GetString(m_byteLaserFile); }
			set { m_byteLaserFile = Encoding.Unicode.GetBytes(value); }
		}
		public string LensFile
		{
			get { return Encoding.Unicode.GetString(m_byteLensFile); }
			set { m_byteLensFile = Encoding.Unicode.GetBytes(value); }
		}
		public string UserFile
		{
			get { return Encoding.Unicode.GetString(m_byteUserFile); }
			set { m_byteUserFile = Encoding.Unicode.GetBytes(value); }
		}

		/// <summary>
		/// The remaining values are kept as given, with no range or sign checks.
		/// </summary>
		public bool MotfCapable { get; set; }
		public float MotfEncoderCal { get; set; }
		public float MotfCalGain { get; set; }
		public UInt16 MotfMode { get; set; }
		public Int16 MotfDirection { get; set; }
		public UInt32 AxisDACRange { get; set; }
		public Int32 JumpPeriodOffset { get; set; }
		public Int32 MarkPeriodOffset { get; set; }
		public UInt32 ServoConfig { get; set; }
		public UInt16 InterlockConfig { get; set; }
		public UInt32 PipelineDelay { get; set; }
	}
}
