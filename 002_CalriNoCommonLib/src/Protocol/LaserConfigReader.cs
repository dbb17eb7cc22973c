/*
 * Holds a laser configuration's values as plain properties that check nothing. The four text
 * fields are stored as Encoding.Unicode bytes in protected fields, and each getter decodes them on
 * every read. The constructor creates the three lists at fixed sizes. Because the lists are
 * getter-only, callers change their entries in place rather than replacing the lists.
 */
using System.Collections;
using System.Text;

namespace CalriNo.CommonLib.Protocol
{
	/// <summary>
	/// The values of a laser configuration. The text fields are kept as Unicode bytes, the init
	/// and deinit strings as ASCII bytes, the forms of their 256-byte slots in
	/// LaserConfigData.ToBytes.
	/// </summary>
	public class LaserConfigReader
	{
		/// <summary>
		/// These start empty, so their getters return "" before any set. Two bytes per character,
		/// e.g. a LineEnd of "\r\n" is 4 bytes, and setting null throws in GetBytes.
		/// </summary>
		protected byte[] m_byteLaserName = new byte[0];
		protected byte[] m_byteLineEnd = new byte[0];
		protected byte[] m_byteDelimiter = new byte[0];
		protected byte[] m_byteInterlockTxtFile = new byte[0];

		public LaserConfigReader()
		{
			// 20 empty byte arrays are added up front, so indexes 0 to 19 can be assigned without
			// Add.
			InitStrings = new ArrayList();
			for (int i = 0; i < 20; i++)
				InitStrings.Add(new byte[0]);
			DeinitStrings = new ArrayList();
			// 10 empty entries, indexes 0 to 9.
			for (int i = 0; i < 10; i++)
				DeinitStrings.Add(new byte[0]);
			CorrTable = new ArrayList();
			// 256 boxed int zeros, indexes 0 to 255.
			for (int i = 0; i < 256; i++)
				CorrTable.Add(0);
		}

		public string Type { get { return "LaserConfigData"; } }
		public string Version { get { return "1.0"; } }
		public string ServerName { get; set; } = "";

		public string LaserName
		{
			get { return Encoding.Unicode.GetString(m_byteLaserName); }
			set { m_byteLaserName = Encoding.Unicode.GetBytes(value); }
		}
		public string LineEnd
		{
			get { return Encoding.Unicode.GetString(m_byteLineEnd); }
			set { m_byteLineEnd = Encoding.Unicode.GetBytes(value); }
		}
		public string Delimiter
		{
			get { return Encoding.Unicode.GetString(m_byteDelimiter); }
			set { m_byteDelimiter = Encoding.Unicode.GetBytes(value); }
		}
		public string InterlockTxtFile
		{
			get { return Encoding.Unicode.GetString(m_byteInterlockTxtFile); }
			set { m_byteInterlockTxtFile = Encoding.Unicode.GetBytes(value); }
		}

		/// <summary>
		/// ArrayList is untyped, so an entry of another type is not rejected here.
		/// </summary>
		public ArrayList InitStrings { get; }
		public ArrayList DeinitStrings { get; }
		public ArrayList CorrTable { get; }

		/// <summary>
		/// None of the values below is checked, e.g. a MinFrequency above MaxFrequency is kept as
		/// given.
		/// </summary>
		public bool FixedFreq { get; set; }
		public bool FixedPW { get; set; }
		public bool FixedWatts { get; set; }
		public bool WattsFlag { get; set; }
		public bool ExtPwrCtrl { get; set; }
		public bool UseExtPwrCtrl { get; set; }
		public bool VisiblePointer { get; set; }
		public bool LaserEnableHigh { get; set; }
		public bool LaserOnHigh { get; set; }
		public bool LaserOn2High { get; set; }
		public int LaserOn2Cfg { get; set; }
		public bool LaserPowerMode { get; set; }
		public bool LaserMOD1High { get; set; }
		public bool LaserMOD2High { get; set; }
		public bool LaserFPKHigh { get; set; }
		public bool InitLaser { get; set; }

		public int MinPulseWidth { get; set; }
		public int MaxPulseWidth { get; set; }
		public int MinBits { get; set; }
		public int MaxBits { get; set; }
		public int InitBits { get; set; }
		public int FpsPosition { get; set; }
		public int FpsWidth { get; set; }
		public int LaserPowerDelay { get; set; }
		public int TickleWidth { get; set; }
		public float TickleFrequency { get; set; }
		public int TickleWidth2 { get; set; }
		public float TickleFrequency2 { get; set; }
		public int MinDutyCycle { get; set; }
		public int MaxDutyCycle { get; set; }
		public int LaserType { get; set; }
		public int LaserPowerMap { get; set; }
		public int InitType { get; set; }
		public uint BaudRate { get; set; }

		public float MinFrequency { get; set; }
		public float MaxFrequency { get; set; }
		public float MinWatts { get; set; }
		public float MaxWatts { get; set; }
		public float MinVolts { get; set; }
		public float MaxVolts { get; set; }

		public uint EnableDelay { get; set; }
		public uint EnableTimeout { get; set; }
		public uint LaserTiming { get; set; }
		public uint LaserModDelay { get; set; }
	}
}
