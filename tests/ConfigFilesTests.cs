/*
 * Builds a new-server folder and a backup folder holding different values, merges them with
 * MergeConfigFiles, and checks each merged file in the new folder. The expected values show that
 * the old value wins where both files hold an element, and elements that only the new file has
 * stay. The lens file to merge is picked through the control files.
 */
using System.IO;
using System.Xml;
using LecServerLoader;
using Xunit;

namespace Tests
{
	public class ConfigFilesTests
	{
		/// <summary>
		/// Loads the whole file and returns the value of the first node matching the XPath. When no
		/// node matches, SelectSingleNode gives null and .Value throws, so an attribute expected to
		/// be absent is checked on its own document.
		/// </summary>
		private static string Value(string pstrFile, string pstrXPath)
		{
			XmlDocument oDoc = new XmlDocument();
			oDoc.Load(pstrFile);
			return oDoc.SelectSingleNode(pstrXPath).Value;
		}

		[Fact]
		public void MergeConfigFilesPutsTheOldValuesIntoTheNewFiles()
		{
			string strNew = ControllerFixture.NewDir();
			string strBackup = ControllerFixture.NewDir();
			// Path and content pairs written to both folders. The backup's AdminConfig is then
			// written again below, with an old value.
			string[] arstrShared = { "Config/AdminConfig.xml", "<Data><Admin>new</Admin></Data>",
				"Config/NoCorrection.xml", "<Data><Corr>new</Corr></Data>", "Config/GlobalConfig.xml", "<Data/>" };
			ControllerFixture.WriteFiles(strNew, arstrShared);
			ControllerFixture.WriteFiles(strNew,
				"Config/LECControlConfig.xml", ControllerFixture.ControlXml("LECLens", 3, "<PipelineDelay>7</PipelineDelay>"),
				"Config/LECLens.xml", "<Data><Name>default</Name><Fields><Field size=\"100\" offset=\"0\"/><Field size=\"110\" offset=\"1\"/></Fields></Data>",
				"Config/laser00.xml", "<Data><Laser>new</Laser></Data>");
			ControllerFixture.WriteFiles(strBackup, arstrShared);
			ControllerFixture.WriteFiles(strBackup,
				"Config/AdminConfig.xml", "<Data><Admin>old</Admin></Data>",
				"Config/LECControlConfig.xml", ControllerFixture.ControlXml("Lens160", 5, ""),
				"Config/Lens160.xml", "<Data><Name>F-Theta</Name><Fields><Field size=\"160\"/><Field size=\"200\" units=\"mm\"/></Fields></Data>",
				"Config/laser00.xml", "<Data><Laser>old</Laser></Data>");
			// Passed by ref, it receives the text that the merge reports.
			string strStatus = "";

			// The user file (LecUser) is in neither folder
			Assert.False(new ConfigFiles().MergeConfigFiles(strNew, strBackup, ref strStatus));

			Assert.StartsWith("WARNING: Some of the Config files are missing", strStatus);
			Assert.Equal("old", Value(Path.Combine(strNew, "Config/AdminConfig.xml"), "/Data/Admin/text()"));
			string strControl = Path.Combine(strNew, "Config/LECControlConfig.xml");
			// AxisDACRange is 3 in the new control file and 5 in the backup, and the backup's 5 is
			// kept. PipelineDelay is found only in the new file, so its 7 stays.
			Assert.Equal("5", Value(strControl, "/Data/AxisDACRange/text()"));
			Assert.Equal("7", Value(strControl, "/Data/PipelineDelay/text()"));
			// The lens file is named by the CONTROL files: the new LECLens merged under the old name
			string strLens = Path.Combine(strNew, "Config/Lens160.xml");
			// The sizes 160 and 200 come from the old lens. The offset 0 comes from the new lens,
			// since the old field had none.
			Assert.Equal("160", Value(strLens, "/Data/Fields/Field[1]/@size"));
			Assert.Equal("0", Value(strLens, "/Data/Fields/Field[1]/@offset"));
			Assert.Equal("200", Value(strLens, "/Data/Fields/Field[2]/@size"));
			// The old second field's units attribute does not appear in the merged lens.
			Assert.Null(new XmlDocument { InnerXml = File.ReadAllText(strLens) }.SelectSingleNode("/Data/Fields/Field[2]/@units"));
			Assert.Equal("F-Theta", Value(strLens, "/Data/Name/text()"));
			// The laser file takes the backup's content as a whole.
			Assert.Equal("old", Value(Path.Combine(strNew, "Config/laser00.xml"), "/Data/Laser/text()"));
		}
	}
}
