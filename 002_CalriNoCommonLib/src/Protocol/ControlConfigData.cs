/*
 * Moves controller settings between three forms: a packed binary block (the byte-array constructor
 * and ToBytes), an XML fragment (the ToXML overloads via XmlHelper) and the Controller1 section of
 * an INI file (FromFile and ToFile). The binary block is five 256-byte file-name slots followed by
 * 35 bytes of numeric settings, 1315 bytes in all. The constructor and ToBytes must keep the same
 * field order and widths. The settings are inherited properties; this class only converts them and
 * defines equality over the numeric settings, CardType and ServerName.
 */
using System;
using System.Text;
using System.IO;
using CalriNo.CommonInteropLib.PInvoke;
using CalriNo.CommonLib.General;
using CalriNo.CommonLib.Extension;
using System.Globalization;

namespace CalriNo.CommonLib.Protocol
{
	public class ControlConfigData : ControlConfigReader, IBaseXmlWriter, IByteData
	{
		
		/// <summary>
		/// Built with user overrides off, so the two float values print with '.' as the decimal
		/// separator whatever the machine's regional settings. Only ToXML uses it; the INI methods
		/// use the current culture.
		/// </summary>
		private CultureInfo usCulture = new CultureInfo("en-US", false);

		public ControlConfigData()
		{
		}

		/// <summary>
		/// Expects at least 1315 bytes. ValueLength, with its UTF-16 default, cuts each 256-byte
		/// slot at the first two-byte zero, so each name array holds only the text bytes, while
		/// iIndex still moves forward a full 256. Example: a slot beginning 41 00 42 00 00 00
		/// yields a 4-byte array.
		/// </summary>
		public ControlConfigData(byte[] pbPacketStream)
		{
			int iIndex = 0;
			int iNumber = ArrayEx.ValueLength(pbPacketStream, iIndex, 256);
			m_byteCorrFile1 = new byte[iNumber];
			Array.Copy(pbPacketStream, iIndex, m_byteCorrFile1, 0, iNumber);
			iIndex += 256;
			iNumber = ArrayEx.ValueLength(pbPacketStream, iIndex, 256);
			m_byteCorrFile2 = new byte[iNumber];
			Array.Copy(pbPacketStream, iIndex, m_byteCorrFile2, 0, iNumber);
			iIndex += 256;
			iNumber = ArrayEx.ValueLength(pbPacketStream, iIndex, 256);
			m_byteLaserFile = new byte[iNumber];
			Array.Copy(pbPacketStream, iIndex, m_byteLaserFile, 0, iNumber);
			iIndex += 256;
			iNumber = ArrayEx.ValueLength(pbPacketStream, iIndex, 256);
			m_byteLensFile = new byte[iNumber];
			Array.Copy(pbPacketStream, iIndex, m_byteLensFile, 0, iNumber);
			iIndex += 256;
			iNumber = ArrayEx.ValueLength(pbPacketStream, iIndex, 256);
			//Don't forget UserFile 
			//Also see ToBytes
			m_byteUserFile = new byte[iNumber];
			Array.Copy(pbPacketStream, iIndex, m_byteUserFile, 0, iNumber);
			iIndex += 256;

			// The numeric fields follow at fixed widths in the machine's byte order: 1 byte for
			// the bool, 4 for each float, int and uint, and 2 for each short and ushort, 35 bytes
			// in all.
			MotfCapable = BitConverter.ToBoolean(pbPacketStream, iIndex);
			iIndex += 1;
			MotfEncoderCal = BitConverter.ToSingle(pbPacketStream, iIndex);
			iIndex += 4;
			MotfCalGain = BitConverter.ToSingle(pbPacketStream, iIndex);
			iIndex += 4;
			MotfMode = BitConverter.ToUInt16(pbPacketStream, iIndex);
			iIndex += 2;
			MotfDirection = BitConverter.ToInt16(pbPacketStream, iIndex);
			iIndex += 2;
			AxisDACRange = BitConverter.ToUInt32(pbPacketStream, iIndex);
			iIndex += 4;
			JumpPeriodOffset = BitConverter.ToInt32(pbPacketStream, iIndex);
			iIndex += 4;
			MarkPeriodOffset = BitConverter.ToInt32(pbPacketStream, iIndex);
			iIndex += 4;
			ServoConfig = BitConverter.ToUInt32(pbPacketStream, iIndex);
			iIndex += 4;
			InterlockConfig = BitConverter.ToUInt16(pbPacketStream, iIndex);
			iIndex += 2;
			PipelineDelay = BitConverter.ToUInt32(pbPacketStream, iIndex);
			iIndex += 4;
		}

		public ControlConfigData(string pstrPathFile)
		{
			// With an empty path or a file that does not exist, nothing is loaded and the
			// inherited defaults stay.
			if (pstrPathFile.Length > 0 && File.Exists(pstrPathFile))
				FromFile(pstrPathFile);
		}

		/// <summary>
		/// Must mirror the byte-array constructor field for field. Each name array goes at the
		/// start of its 256-byte slot and the rest of the slot stays zero, which is how the reader
		/// finds the end. Each name array must therefore be at most 256 bytes or it spills into the
		/// next slot.
		/// </summary>
		public byte[] ToBytes()
		{
			byte[] arbyteMotfCapable = BitConverter.GetBytes(MotfCapable);
			byte[] arbyteMotfEncoderCal = BitConverter.GetBytes(MotfEncoderCal);
			byte[] arbyteMotfCalGain = BitConverter.GetBytes(MotfCalGain);
			byte[] arbyteMotfMode = BitConverter.GetBytes(MotfMode);
			byte[] arbyteMotfDirection = BitConverter.GetBytes(MotfDirection);
			byte[] arbyteAxisDACRange = BitConverter.GetBytes(AxisDACRange);
			byte[] arbyteJumpPeriodOffset = BitConverter.GetBytes(JumpPeriodOffset);
			byte[] arbyteMarkPeriodOffset = BitConverter.GetBytes(MarkPeriodOffset);
			byte[] arbyteServoConfig = BitConverter.GetBytes(ServoConfig);
			byte[] arbyteInterlockConfig = BitConverter.GetBytes(InterlockConfig);
			byte[] arbytePipelineDelay = BitConverter.GetBytes(PipelineDelay);


			//+ Caution about this buffer length
			//- Caution about this buffer length
			byte[] arData = new byte[
				1280 +
				arbyteMotfCapable.Length + arbyteMotfEncoderCal.Length + arbyteMotfCalGain.Length +
				arbyteMotfMode.Length + arbyteMotfDirection.Length + arbyteAxisDACRange.Length +
				arbyteJumpPeriodOffset.Length + arbyteMarkPeriodOffset.Length + arbyteServoConfig.Length +
				arbyteInterlockConfig.Length + arbytePipelineDelay.Length
			];
			// The buffer is 1280 bytes for the five slots plus 35 bytes from the GetBytes arrays,
			// 1315 in all.
			int iIndex = 0;
			Array.Copy(m_byteCorrFile1, 0, arData, iIndex, m_byteCorrFile1.Length);
			iIndex += 256;
			Array.Copy(m_byteCorrFile2, 0, arData, iIndex, m_byteCorrFile2.Length);
			iIndex += 256;
			Array.Copy(m_byteLaserFile, 0, arData, iIndex, m_byteLaserFile.Length);
			iIndex += 256;
			Array.Copy(m_byteLensFile, 0, arData, iIndex, m_byteLensFile.Length);
			iIndex += 256;
			Array.Copy(m_byteUserFile, 0, arData, iIndex, m_byteUserFile.Length);
			iIndex += 256;

			// From here iIndex moves by each field's own width, which gives the same offsets the
			// constructor reads with its fixed steps.
			Array.Copy(arbyteMotfCapable, 0, arData, iIndex, arbyteMotfCapable.Length);
																									iIndex += arbyteMotfCapable.Length;
			Array.Copy(arbyteMotfEncoderCal, 0, arData, iIndex, arbyteMotfEncoderCal.Length);
																									iIndex += arbyteMotfEncoderCal.Length;
			Array.Copy(arbyteMotfCalGain, 0, arData, iIndex, arbyteMotfCalGain.Length);
																									iIndex += arbyteMotfCalGain.Length;
			Array.Copy(arbyteMotfMode, 0, arData, iIndex, arbyteMotfMode.Length);
																									iIndex += arbyteMotfMode.Length;
			Array.Copy(arbyteMotfDirection, 0, arData, iIndex, arbyteMotfDirection.Length);
																									iIndex += arbyteMotfDirection.Length; 
			Array.Copy(arbyteAxisDACRange, 0, arData, iIndex, arbyteAxisDACRange.Length);
																									iIndex += arbyteAxisDACRange.Length;
			Array.Copy(arbyteJumpPeriodOffset, 0, arData, iIndex, arbyteJumpPeriodOffset.Length);
																									iIndex += arbyteJumpPeriodOffset.Length;
			Array.Copy(arbyteMarkPeriodOffset, 0, arData, iIndex, arbyteMarkPeriodOffset.Length);
																									iIndex += arbyteMarkPeriodOffset.Length;
			Array.Copy(arbyteServoConfig, 0, arData, iIndex, arbyteServoConfig.Length);
																									iIndex += arbyteServoConfig.Length;
			Array.Copy(arbyteInterlockConfig, 0, arData, iIndex, arbyteInterlockConfig.Length);
																									iIndex += arbyteInterlockConfig.Length;
			Array.Copy(arbytePipelineDelay, 0, arData, iIndex, arbytePipelineDelay.Length);
																									iIndex += arbytePipelineDelay.Length;
			return arData;
		}

		public string ToXML()
		{
			return XmlHelper.ToXML(this, 0);
		}

		public string ToXML(uint puiIndent)
		{
			return XmlHelper.ToXML(this, puiIndent);
		}

		public string ToXMLHeader()
		{
			return XmlHelper.ToXMLHeader(this);
		}

		public string ToXMLFooter()
		{
			return XmlHelper.ToXMLFooter(this);
		}

		/// <summary>
		/// Writes one element per setting, each on its own line indented by XmlHelper.Indent plus a
		/// tab, and finishes with a newline at the outer indent. File names are cut to the bare
		/// name with no directory or extension, so dir\lens.ctb becomes lens. ServoConfig and
		/// InterlockConfig are written in hex (255 becomes FF). The element names IntlockConfig and
		/// LaserPipelineDelay differ from the property names, and anything parsing this XML sees
		/// these names.
		/// </summary>
		public void ToXML(System.Xml.XmlTextWriter poWrite, uint puiTabIndent)
		{
			string strIndent = XmlHelper.Indent(puiTabIndent);
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');

			poWrite.WriteElementString("CorrFile1", Path.GetFileNameWithoutExtension(CorrFile1));
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("CorrFile2", Path.GetFileNameWithoutExtension(CorrFile2));
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("LaserFile", Path.GetFileNameWithoutExtension(LaserFile));
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("LensFile", Path.GetFileNameWithoutExtension(LensFile));
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("UserFile", Path.GetFileNameWithoutExtension(UserFile));
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');

			poWrite.WriteElementString("MotfCapable", MotfCapable.ToString());
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("MotfEncoderCal", MotfEncoderCal.ToString(usCulture));
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("MotfCalGain", MotfCalGain.ToString(usCulture));
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("MotfMode", MotfMode.ToString());
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("MotfDirection", MotfDirection.ToString());
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("AxisDACRange", AxisDACRange.ToString());
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("JumpPeriodOffset", JumpPeriodOffset.ToString());
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("MarkPeriodOffset", MarkPeriodOffset.ToString());
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("ServoConfig", ServoConfig.ToString("X"));
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("IntlockConfig", InterlockConfig.ToString("X"));
			poWrite.WriteWhitespace("\r\n" + strIndent + '\t');
			poWrite.WriteElementString("LaserPipelineDelay", PipelineDelay.ToString());
			poWrite.WriteWhitespace("\r\n" + strIndent);
		}

		public void ToXMLHeader(System.Xml.XmlTextWriter poWrite)
		{
			XmlHelper.ToXMLHeader(poWrite, Type, Version);
		}

		public void ToXMLFooter(System.Xml.XmlTextWriter poWrite)
		{
			XmlHelper.ToXMLFooter(poWrite);
		}

		/// <summary>
		/// Requires the same runtime type, CardType, every numeric setting and ServerName. Floats
		/// are compared exactly, and ServerName uses culture-sensitive string CompareTo.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;

			ControlConfigData ccd = (ControlConfigData)obj;

			if (CardType != ccd.CardType)
				return false;
			if (MotfCapable != ccd.MotfCapable)
				return false;
			if (MotfEncoderCal != ccd.MotfEncoderCal)
				return false;
			if (MotfCalGain != ccd.MotfCalGain)
				return false;
			if (MotfMode != ccd.MotfMode)
				return false;
			if (MotfDirection != ccd.MotfDirection)
				return false;
			if (AxisDACRange != ccd.AxisDACRange)
				return false;
			if (JumpPeriodOffset != ccd.JumpPeriodOffset)
				return false;
			if (MarkPeriodOffset != ccd.MarkPeriodOffset)
				return false;
			if (ServoConfig != ccd.ServoConfig)
				return false;
			if (InterlockConfig != ccd.InterlockConfig)
				return false;
			if (PipelineDelay != ccd.PipelineDelay)
				return false;
			if (ServerName.CompareTo(ccd.ServerName) != 0)
				return false;
			//Ignore file names, doesn't need to compare

			return true;
		}

		/// <summary>
		/// Combines exactly the fields that Equals compares, so equal objects hash the same. The
		/// multiply-add wraps on overflow in the default unchecked context.
		/// </summary>
		public override int GetHashCode()
		{
			int iHash = 17;
			iHash = 37 * iHash + CardType.GetHashCode();
			iHash = 37 * iHash + MotfCapable.GetHashCode();
			iHash = 37 * iHash + MotfEncoderCal.GetHashCode();
			iHash = 37 * iHash + MotfCalGain.GetHashCode();
			iHash = 37 * iHash + MotfMode.GetHashCode();
			iHash = 37 * iHash + MotfDirection.GetHashCode();
			iHash = 37 * iHash + AxisDACRange.GetHashCode();
			iHash = 37 * iHash + JumpPeriodOffset.GetHashCode();
			iHash = 37 * iHash + MarkPeriodOffset.GetHashCode();
			iHash = 37 * iHash + ServoConfig.GetHashCode();
			iHash = 37 * iHash + InterlockConfig.GetHashCode();
			iHash = 37 * iHash + PipelineDelay.GetHashCode();
			iHash = 37 * iHash + ServerName.GetHashCode();
			return iHash;
		}

		/// <summary>
		/// Reads the Controller1 section through the Win32 profile API, passing each setting's
		/// current value as the default, so a missing key leaves that setting in effect unchanged.
		/// Strings use a 260-character buffer. JumpPeriodOffset and MarkPeriodOffset have no key
		/// here and are not touched.
		/// </summary>
		public void FromFile(string pstrFileName)
		{
			StringBuilder sb = new StringBuilder(260);

			// #1
			int dwRet = IniFile.GetPrivateProfileString(
				"Controller1", "corrfile1", CorrFile1, sb, 260, pstrFileName);
			// A nonzero count means text was copied, either the stored value or the default. Zero
			// leaves the property as it was.
			if (dwRet != 0)
				CorrFile1 = sb.ToString();

			// #2
			dwRet = IniFile.GetPrivateProfileString(
				"Controller1", "corrfile2", CorrFile2, sb, 260, pstrFileName);
			if (dwRet != 0)
				CorrFile2 = sb.ToString();

			// #3
			dwRet = IniFile.GetPrivateProfileString(
				"Controller1", "laserfile", LaserFile, sb, 260, pstrFileName);
			if (dwRet != 0)
				LaserFile = sb.ToString();

			// #4
			dwRet = IniFile.GetPrivateProfileString(
				"Controller1", "lensfile", LensFile, sb, 260, pstrFileName);
			if (dwRet != 0)
				LensFile = sb.ToString();

			// #5
			dwRet = IniFile.GetPrivateProfileString(
				"Controller1", "userfile", UserFile, sb, 260, pstrFileName);
			if (dwRet != 0)
				UserFile = sb.ToString();	

			// #6
			MotfCapable = (IniFile.GetPrivateProfileInt(
				"Controller1", "motfcapable", MotfCapable ? 1 : 0, pstrFileName) == 0) ? false : true;

			// #7
			dwRet = IniFile.GetPrivateProfileString(
				"Controller1", "motfcountsperbit", MotfEncoderCal.ToString(), sb, 260, pstrFileName);
			// Parsed with the current culture, the same culture that formats the default here and
			// the value written by ToFile.
			if (dwRet != 0)
				MotfEncoderCal = Convert.ToSingle(sb.ToString());

			// #8
			dwRet = IniFile.GetPrivateProfileString(
				"Controller1", "motfdigitalgain", MotfCalGain.ToString(), sb, 260, pstrFileName);
			if (dwRet != 0)
				MotfCalGain = Convert.ToSingle(sb.ToString());

			// #9
			MotfMode = (UInt16)IniFile.GetPrivateProfileInt(
				"Controller1", "motfcountersim", MotfMode, pstrFileName);

			// #10
			MotfDirection = (Int16)IniFile.GetPrivateProfileInt(
				"Controller1", "motforientation", MotfDirection, pstrFileName);

			// #11
			AxisDACRange = (UInt32)IniFile.GetPrivateProfileInt(
				"Controller1", "dacrange", (int)AxisDACRange, pstrFileName);

			// #12
			ServoConfig = (UInt32)IniFile.GetPrivateProfileInt(
				"Controller1", "servoconfig", (int)ServoConfig, pstrFileName);

			// #13
			InterlockConfig = (UInt16)IniFile.GetPrivateProfileInt(
				"Controller1", "interlockconfig", InterlockConfig, pstrFileName);

			// #14
			PipelineDelay = (UInt32)IniFile.GetPrivateProfileInt(
				"Controller1", "pipelinedelay", (int)PipelineDelay, pstrFileName);
		}

		/// <summary>
		/// Writes the same Controller1 keys that FromFile reads, each value as text in the current
		/// culture. Unlike in ToXML, ServoConfig and InterlockConfig are decimal here, which is the
		/// form GetPrivateProfileInt reads back.
		/// </summary>
		public void ToFile(string pstrFileName)
		{
			IniFile.WritePrivateProfileString(
				"Controller1", "corrfile1", CorrFile1, pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "corrfile2", CorrFile2, pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "laserfile", LaserFile, pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "lensfile", LensFile, pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "userfile", UserFile, pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "motfcapable", MotfCapable ? "1" : "0", pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "motfcountsperbit", MotfEncoderCal.ToString(), pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "motfdigitalgain", MotfCalGain.ToString(), pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "motfcountersim", MotfMode.ToString(), pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "motforientation", MotfDirection.ToString(), pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "dacrange", AxisDACRange.ToString(), pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "servoconfig", ServoConfig.ToString(), pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "interlockconfig", InterlockConfig.ToString(), pstrFileName);
			IniFile.WritePrivateProfileString(
				"Controller1", "pipelinedelay", PipelineDelay.ToString(), pstrFileName);
		}
	}
}
