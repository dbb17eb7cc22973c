/*
 * Round-trips ControlConfigData through its packed bytes and its INI file, and compares the
 * results with Equals. Checks the text of the XML form. Also checks how an INI file with keys in
 * mixed case, a repeated key and a value with trailing letters is read.
 */
using System.IO;
using CalriNo.CommonLib.Protocol;
using Xunit;

namespace Tests
{
	public class ControlConfigDataTests
	{
		/// <summary>
		/// Gives every field a distinct value: negatives for the direction and both offsets, and
		/// values that read clearly as hex for the two bit fields.
		/// </summary>
		private static ControlConfigData Sample()
		{
			ControlConfigData config = new ControlConfigData();
			config.CorrFile1 = "Corr50.xml";
			config.CorrFile2 = "NoCorrection.xml";
			config.LaserFile = "laser03.cfg";
			config.LensFile = "Lens160.xml";
			config.UserFile = "LecUser.xml";
			config.MotfCapable = true;
			config.MotfEncoderCal = 2.5f;
			config.MotfCalGain = 1.25f;
			config.MotfMode = 3;
			config.MotfDirection = -1;
			config.AxisDACRange = 5;
			config.JumpPeriodOffset = -20;
			config.MarkPeriodOffset = 30;
			config.ServoConfig = 0xAB;
			config.InterlockConfig = 0x1F;
			config.PipelineDelay = 640;
			return config;
		}

		[Fact]
		public void BytesRoundTrip()
		{
			ControlConfigData config = Sample();

			ControlConfigData parsed = new ControlConfigData(config.ToBytes());

			// Compares the whole object through Equals. The two string checks after it show that
			// file names survive the byte form.
			Assert.Equal(config, parsed);
			Assert.Equal("Corr50.xml", parsed.CorrFile1);
			Assert.Equal("LecUser.xml", parsed.UserFile);
		}

		[Fact]
		public void XmlHoldsTheValuesInTheDataElement()
		{
			ControlConfigData config = Sample();

			string strXml = config.ToXML();

			Assert.StartsWith("<?xml", strXml);
			Assert.Contains("<Data type=\"ControlConfigData\" version=\"1.0\">", strXml);
			// The XML form drops the extension, so Corr50.xml is written as Corr50. ServoConfig
			// 0xAB appears below as upper-case hex with no prefix.
			Assert.Contains("<CorrFile1>Corr50</CorrFile1>", strXml);
			Assert.Contains("<MotfEncoderCal>2.5</MotfEncoderCal>", strXml);
			Assert.Contains("<ServoConfig>AB</ServoConfig>", strXml);
			Assert.EndsWith("</Data>", strXml);
			Assert.Equal("<Data type=\"ControlConfigData\" version=\"1.0\">", config.ToXMLHeader());
			Assert.Equal("</Data>", config.ToXMLFooter());
		}

		[Fact]
		public void IniFileRoundTripAndEquals()
		{
			string strFile = Path.GetTempFileName();
			ControlConfigData config = Sample();
			// The INI form holds no period offsets
			config.JumpPeriodOffset = 0;
			config.MarkPeriodOffset = 0;
			config.ToFile(strFile);

			ControlConfigData loaded = new ControlConfigData(strFile);

			Assert.Equal(config, loaded);
			Assert.Equal("Lens160.xml", loaded.LensFile);
			// Changing a single field, 640 to 641, is enough to break equality.
			loaded.PipelineDelay = 641;
			Assert.NotEqual(config, loaded);
			File.Delete(strFile);
		}

		[Fact]
		public void FromFileMatchesNamesWithoutRegardToCase()
		{
			string strFile = Path.GetTempFileName();
			// MOTFORIENTATION appears twice: 5 under [HEADER] and -1 under [controller1]. The test
			// expects -1. ServoConfig=12abc is expected to read as 12, so only its leading decimal
			// digits count, and PipelineDelay is absent so it should stay 0.
			File.WriteAllText(strFile, "[HEADER]\r\nmotforientation=5\r\n[controller1]\r\nLaserFile = laser07.cfg\r\nMOTFORIENTATION=-1\r\nServoConfig=12abc\r\n");

			ControlConfigData loaded = new ControlConfigData(strFile);

			Assert.Equal("laser07.cfg", loaded.LaserFile);
			Assert.Equal(-1, loaded.MotfDirection);
			Assert.Equal(12u, loaded.ServoConfig);
			Assert.Equal(0u, loaded.PipelineDelay);
			File.Delete(strFile);
		}
	}
}
