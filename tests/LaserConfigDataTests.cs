/*
 * Round-trips LaserConfigData through its bytes and through a cfg file carrying an id, checks its
 * XML text and its Equals, and works power conversions through their numbers. Also checks how
 * laser files are numbered and found in a folder.
 */
using System.IO;
using System.Text;
using CalriNo.CommonLib.Protocol;
using Xunit;

namespace Tests
{
	public class LaserConfigDataTests
	{
		/// <summary>
		/// Fills one init and one deinit slot, and the CorrTable entries 0 and 255, so both ends of
		/// the table are carried.
		/// </summary>
		private static LaserConfigData Sample()
		{
			LaserConfigData laser = new LaserConfigData();
			laser.LaserName = "CO2 30W";
			laser.LineEnd = "CR";
			laser.Delimiter = ",";
			laser.InterlockTxtFile = "interlock.txt";
			laser.WattsFlag = true;
			laser.LaserOn2Cfg = 3;
			laser.MinBits = 0;
			laser.MaxBits = 255;
			laser.MaxWatts = 30.5f;
			laser.TickleFrequency = 5000.5f;
			laser.TickleFrequency2 = 20.5f;
			laser.BaudRate = 9600;
			laser.LaserModDelay = 12;
			laser.InitStrings[0] = Encoding.ASCII.GetBytes("ON");
			laser.DeinitStrings[0] = Encoding.ASCII.GetBytes("OFF");
			laser.CorrTable[0] = 7;
			laser.CorrTable[255] = -9;
			return laser;
		}

		[Fact]
		public void BytesRoundTrip()
		{
			LaserConfigData laser = Sample();

			LaserConfigData parsed = new LaserConfigData(laser.ToBytes());

			Assert.Equal(20.5f, parsed.TickleFrequency2);
			Assert.Equal("CO2 30W", parsed.LaserName);
			// InitStrings elements come back typed as object and need the cast to byte[].
			Assert.Equal("ON", Encoding.ASCII.GetString((byte[])parsed.InitStrings[0]));
			Assert.Equal(-9, (int)parsed.CorrTable[255]);
			// Most init slots are empty: empty slots compare equal
			Assert.Equal(laser, parsed);
		}

		[Fact]
		public void XmlHasNoDeclarationAndHoldsTheValues()
		{
			string strXml = Sample().ToXML();

			// Unlike ControlConfigData, the XML starts straight at Data with no declaration, and
			// some element names are short forms (LsrName, TickleFreq2).
			Assert.StartsWith("<Data type=\"LaserConfigData\" version=\"1.0\">", strXml);
			Assert.Contains("<TickleFreq2>20.5</TickleFreq2>", strXml);
			Assert.Contains("<Watts min=\"0\" max=\"30.5\" />", strXml);
			Assert.Contains("<LsrName>CO2 30W</LsrName>", strXml);
			Assert.Contains("<InitString>ON</InitString>", strXml);
			Assert.Contains("<DeinitString>OFF</DeinitString>", strXml);
			Assert.Contains("<Entry>-9</Entry>", strXml);
			Assert.EndsWith("</Data>", strXml);
		}

		[Fact]
		public void ToFileWithIdThenFromFile()
		{
			string strFile = Path.GetTempFileName();
			LaserConfigData laser = Sample();
			// The id is added to the name in parentheses, giving CO2 30W (A1). FromFile splits it
			// off again: it returns A1 and leaves the bare name.
			laser.ToFile(strFile, "A1");
			Assert.Contains("name=CO2 30W (A1)", File.ReadAllText(strFile));

			LaserConfigData loaded = new LaserConfigData();
			string strId = loaded.FromFile(strFile);

			Assert.Equal("A1", strId);
			Assert.Equal("CO2 30W", loaded.LaserName);
			Assert.Equal(laser, loaded);
			// The init strings loaded from the file pack like any other
			Assert.Equal(laser.ToBytes(), loaded.ToBytes());
			File.Delete(strFile);
		}

		[Fact]
		public void EqualsComparesTheInitStrings()
		{
			LaserConfigData laser = Sample();
			// Slot 19 is otherwise unused, so this shows that Equals reaches every slot and not
			// only those Sample fills.
			laser.InitStrings[19] = Encoding.ASCII.GetBytes("LAST");

			Assert.NotEqual(Sample(), laser);
			Assert.Equal(Sample(), Sample());
		}

		[Fact]
		public void PowerInWattsAndPercent()
		{
			LaserConfigData laser = new LaserConfigData();
			laser.WattsFlag = true;
			laser.MaxWatts = 50;
			laser.MinBits = 0;
			laser.MaxBits = 255;
			// With watts, 0..255 bits and MaxWatts 50: 25 W gives 25/50 x 255 = 127.5. 80 W is
			// over the maximum and gives 255, the top of the range.
			Assert.Equal(127.5f, laser.CalcLogicalPower(25));
			Assert.Equal(255f, laser.CalcLogicalPower(80));

			// With the range reversed, 10 W gives 255 - 10/50 x 255 = 204, and 204 maps back to
			// 10.
			laser.MinBits = 255;
			laser.MaxBits = 0;
			Assert.Equal(204f, laser.CalcLogicalPower(10), 3);
			Assert.Equal(10f, laser.CalcDevicePower(204), 3);

			laser.MinBits = 0;
			laser.MaxBits = 200;
			// 100 of 200 bits gives 100/200 x 50 = 25 W. 230 bits lies above MaxBits and gives 0,
			// not 50.
			Assert.Equal(25f, laser.CalcDevicePower(100));
			Assert.Equal(0f, laser.CalcDevicePower(230));

			// Without watts the value is a percent of the bit range: 40% of 200 is 80, and 100
			// bits is 50%.
			laser.WattsFlag = false;
			Assert.Equal(80f, laser.CalcLogicalPower(40), 3);
			Assert.Equal(50f, laser.CalcDevicePower(100));
		}

		[Fact]
		public void FindLaserFileAndNextLaserFile()
		{
			// A fresh random folder, so no earlier laser files affect the numbering.
			string strDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(strDir);
			Assert.Equal("laser00.cfg", LaserConfigData.NextLaserFile(strDir));
			File.WriteAllText(Path.Combine(strDir, "laser03.cfg"), "[LASER]\r\nname=CO2\r\n");
			File.WriteAllText(Path.Combine(strDir, "laser07.cfg"), "[laser]\r\nNAME=YAG\r\n");
			File.WriteAllText(Path.Combine(strDir, "laserXY.cfg"), "[LASER]\r\nname=Fiber\r\n");

			// One past the highest number found (07 gives 08), not the first free one. laserXY.cfg
			// has no number and is skipped.
			Assert.Equal("laser08.cfg", LaserConfigData.NextLaserFile(strDir));
			Assert.Equal("laser03.cfg", LaserConfigData.FindLaserFile("CO2", strDir, "laser03.cfg"));
			// laser07.cfg is found although its section and key are in other cases ([laser],
			// NAME).
			Assert.Equal("laser07.cfg", LaserConfigData.FindLaserFile("YAG", strDir, "laser03.cfg"));
			// No file holds Diode, and the call returns an empty string.
			Assert.Equal("", LaserConfigData.FindLaserFile("Diode", strDir, ""));
			Directory.Delete(strDir, true);
		}
	}
}
