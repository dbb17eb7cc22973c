/*
 * Runs the loader against the controller that ControllerFixture provides. It covers searching by
 * broadcast and reading system info, single-file and folder transfers, and the file actions, each
 * checked by its error code and by the files it leaves on the controller's disk. The last test
 * drives a whole load through the form and then checks the controller and the backup.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LecServerLoader;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Tests in one xUnit collection run one after another, and the constructor receives the single
	/// fixture shared across the collection, so no two tests touch the controller's disk at once.
	/// </summary>
	[Collection("Controller")]
	public class LoaderTests
	{
		/// <summary>
		/// The loader methods return uint codes, so success is cast once here for comparisons.
		/// </summary>
		private const uint OK = (uint)Server.mErrs.ERR_OK;
		private readonly ControllerFixture m_oController;

		public LoaderTests(ControllerFixture poController)
		{
			m_oController = poController;
		}

		[Fact]
		public void SearchFindsTheControllerAndReadsItsSysInfo()
		{
			ECBroadcast broadcast = new ECBroadcast("127.0.0.1");
			int iCount;
			string strList, strSysInfo;
			uint uiResult = broadcast.SearchEC1000s(out iCount, out strList, 3);
			broadcast.ReadSysInfo(ControllerFixture.Name, out strSysInfo);
			broadcast.Detach();

			// 0 reports a found controller. The single controller's name is the whole list.
			Assert.Equal(0u, uiResult);
			Assert.Equal(1, iCount);
			Assert.Equal(ControllerFixture.Name, strList);
			// ReadSysInfo fills these public fields with the controller's versions, address and
			// port.
			Assert.Equal("2.1.0", broadcast.strCurrServerVer);
			Assert.Equal("3.4", broadcast.strCurrFpgaVer);
			Assert.Equal("127.0.0.1", broadcast.strCurrECAddress);
			Assert.Equal(5001, broadcast.iCurrECPortNumber);
		}

		[Fact]
		public void SearchWithNoControllerReturnsOne()
		{
			// The stand-in announces to 127.0.0.1 only
			ECBroadcast broadcast = new ECBroadcast("127.0.0.2");
			int iCount;
			string strList;
			uint uiResult = broadcast.SearchEC1000s(out iCount, out strList, 2);
			broadcast.Detach();

			// With nothing answering, the search returns 1 and a count of 0.
			Assert.Equal(1u, uiResult);
			Assert.Equal(0, iCount);
		}

		[Fact]
		public void MoveFileUploadsIntoMissingFoldersAndDownloads()
		{
			// Clears the controller's disk. The later calls seed it with path and content pairs.
			m_oController.ResetDisk();
			LoaderFTP ftp = new LoaderFTP(ControllerFixture.NewForm());
			string strLocal = Path.Combine(ControllerFixture.NewDir(), "job.lec");
			File.WriteAllText(strLocal, "job data");

			// After the reset no Jobs folder exists, yet the upload lands in
			// Disk/USBFlash/LEC/Jobs, so the folders are made on the way.
			Assert.Equal(OK, ftp.MoveFile(strLocal, "job.lec", (int)LoaderFTP.RemoteLocation.JobUSB, false, false));
			Assert.Equal("job data", File.ReadAllText(m_oController.DiskPath("Disk/USBFlash/LEC/Jobs/job.lec")));

			// The local copy is removed first, so the text read afterwards can only have come from
			// the download.
			File.Delete(strLocal);
			Assert.Equal(OK, ftp.MoveFile(strLocal, "job.lec", (int)LoaderFTP.RemoteLocation.JobUSB, true, false));
			Assert.Equal("job data", File.ReadAllText(strLocal));
		}

		[Fact]
		public void MoveFileRefusals()
		{
			m_oController.ResetDisk("Disk/lec.out", "old");
			LoaderFTP ftp = new LoaderFTP(ControllerFixture.NewForm());
			string strLocal = Path.Combine(ControllerFixture.NewDir(), "lec.out");
			File.WriteAllText(strLocal, "new");

			// With the last flag false, an existing remote file is refused with
			// ERR_TARGET_FILE_EXISTS.
			Assert.Equal((uint)Server.mErrs.ERR_TARGET_FILE_EXISTS, ftp.MoveFile(strLocal, "lec.out", (int)LoaderFTP.RemoteLocation.Firmware, false, false));
			Assert.Equal((uint)Server.mErrs.ERR_TARGET_FILE_NOT_FOUND, ftp.MoveFile(strLocal, "lec2.out", (int)LoaderFTP.RemoteLocation.Firmware, true, true));
			Assert.Equal((uint)Server.mErrs.ERR_UNKNOWN_DIR, ftp.MoveFile(strLocal, "lec.out", (int)LoaderFTP.RemoteLocation.Server2, true, true));
			Assert.Equal((uint)Server.mErrs.ERR_UNKNOWN_DIR, ftp.MoveFile(strLocal, "lec.out", (int)LoaderFTP.RemoteLocation.Drive, false, true));
			ftp.Authenticate(ControllerFixture.User, "wrong");
			// After a wrong password, connecting fails. The asserts that follow show that none of
			// the refused calls changed either copy.
			Assert.Equal((uint)Server.mErrs.ERR_UNABLE_TO_CONNECT, ftp.MoveFile(strLocal, "lec.out", (int)LoaderFTP.RemoteLocation.Firmware, false, true));
			Assert.Equal("old", File.ReadAllText(m_oController.DiskPath("Disk/lec.out")));
			Assert.Equal("new", File.ReadAllText(strLocal));
		}

		[Fact]
		public void MoveDirDownloadsLocalMgrXAsLocalMgrAndUploadsAFolder()
		{
			m_oController.ResetDisk("Disk/LEC/LocalMgrX.exe", "manager", "Disk/LEC/LecLib.dll", "library");
			LoaderFTP ftp = new LoaderFTP(ControllerFixture.NewForm());
			string strBackup = ControllerFixture.NewDir();

			// Downloading the Server location stores LocalMgrX.exe under the name LocalMgr.exe,
			// and no file named LocalMgrX.exe is left.
			Assert.Equal(OK, ftp.MoveDir(strBackup, (int)LoaderFTP.RemoteLocation.Server, true, true));

			Assert.Equal("manager", File.ReadAllText(Path.Combine(strBackup, "LocalMgr.exe")));
			Assert.Equal("library", File.ReadAllText(Path.Combine(strBackup, "LecLib.dll")));
			Assert.False(File.Exists(Path.Combine(strBackup, "LocalMgrX.exe")));

			// An upload sends the local folder's files, into a folder that it makes
			Assert.Equal(OK, ftp.MoveDir(strBackup, (int)LoaderFTP.RemoteLocation.Fonts, false, false));
			Assert.Equal("library", File.ReadAllText(m_oController.DiskPath("Disk/LEC/Fonts/LecLib.dll")));
			Assert.Equal("manager", File.ReadAllText(m_oController.DiskPath("Disk/LEC/Fonts/LocalMgr.exe")));
		}

		[Fact]
		public void ManageFilesDeletesRenamesAndDeletesAFolder()
		{
			m_oController.ResetDisk("Disk/LEC/old.dll", "", "Disk/LEC/LecLib.dll", "library",
				"Disk/LEC/Config/a.xml", "", "Disk/LEC/Config/b.xml", "");
			LoaderFTP ftp = new LoaderFTP(ControllerFixture.NewForm());

			// Delete, then rename, then delete a folder. Config still holds two files, yet
			// jaDELETEDIR removes it.
			Assert.Equal(OK, ftp.ManageFiles((int)LoaderFTP.RemoteLocation.Server, "old.dll", "", (uint)Server.actionType.jaDELETE));
			Assert.Equal(OK, ftp.ManageFiles((int)LoaderFTP.RemoteLocation.Server, "LecLib.dll", "LecLib2.dll", (uint)Server.actionType.jaRENAME));
			Assert.Equal(OK, ftp.ManageFiles((int)LoaderFTP.RemoteLocation.Server, "Config", "", (uint)Server.actionType.jaDELETEDIR));

			// Only the renamed library is left in Disk/LEC.
			Assert.Equal(new string[] { "LecLib2.dll" }, Array.ConvertAll(Directory.GetFileSystemEntries(m_oController.DiskPath("Disk/LEC")), Path.GetFileName));
			Assert.Equal("library", File.ReadAllText(m_oController.DiskPath("Disk/LEC/LecLib2.dll")));
		}

		[Fact]
		public void ManageFilesFailures()
		{
			m_oController.ResetDisk("Disk/LEC/Jobs/a.lec", "", "Disk/LEC/Jobs/Old/b.lec", "");
			LoaderFTP ftp = new LoaderFTP(ControllerFixture.NewForm());

			// Fonts does not exist under the Server location, and Server2 is not a known location
			// at all. Both give ERR_UNKNOWN_DIR.
			Assert.Equal((uint)Server.mErrs.ERR_UNKNOWN_DIR, ftp.ManageFiles((int)LoaderFTP.RemoteLocation.Server, "Fonts", "", (uint)Server.actionType.jaDELETEDIR));
			Assert.Equal((uint)Server.mErrs.ERR_UNKNOWN_DIR, ftp.ManageFiles((int)LoaderFTP.RemoteLocation.Server2, "a.dll", "", (uint)Server.actionType.jaDELETE));
			// The subfolder stays, so the folder can't be removed
			Assert.Equal((uint)Server.mErrs.ERR_UNABLE_TO_EXECUTE_COMMAND, ftp.ManageFiles((int)LoaderFTP.RemoteLocation.Server, "Jobs", "", (uint)Server.actionType.jaDELETEDIR));
			Assert.True(File.Exists(m_oController.DiskPath("Disk/LEC/Jobs/Old/b.lec")));
			// a.lec is gone although the call failed, so files already deleted are not put back.
			Assert.False(File.Exists(m_oController.DiskPath("Disk/LEC/Jobs/a.lec")));
		}

		[Fact]
		public void LoadPutsTheNewServerOntoTheController()
		{
			// The old control file names Lens160. The merged file is checked for that name below.
			string strOldControl = ControllerFixture.ControlXml("Lens160", 5, "");
			m_oController.ResetDisk("Disk/lec.out", "old firmware", "Disk/LEC/LocalMgr.exe", "old manager",
				"Disk/LEC/Config/LECControlConfig.xml", strOldControl);
			string strNewServer = ControllerFixture.NewDir();
			ControllerFixture.WriteFiles(strNewServer, "lec.out", "new firmware", "LocalMgr.exe", "new manager",
				"LecLib.dll", "new library", "Config/LECControlConfig.xml", ControllerFixture.ControlXml("LECLens", 3, "<PipelineDelay>0</PipelineDelay>"));
			// The backup folder does not exist yet. The asserts at the end find the old files in
			// it, so the load makes it.
			string strBackup = Path.Combine(ControllerFixture.NewDir(), "backup");

			Form1 form = ControllerFixture.NewForm();
			// Field reads the form's controls by name. The load takes its login and folders from
			// these text boxes.
			ControllerFixture.Field<TextBox>(form, "textBoxUserName").Text = ControllerFixture.User;
			ControllerFixture.Field<TextBox>(form, "textBoxPassword").Text = ControllerFixture.Password;
			ControllerFixture.Field<TextBox>(form, "textBoxNewServer").Text = strNewServer;
			ControllerFixture.Field<TextBox>(form, "textBoxBackup").Text = strBackup;
			Button buttonLoad = ControllerFixture.Field<Button>(form, "buttonLoad");
			// PerformClick raises Click only when the button can be selected, and that needs the
			// form shown.
			form.Show();
			buttonLoad.PerformClick();
			// The button is disabled at once, so the load goes on without blocking the click. Its
			// being enabled again marks the end.
			Assert.False(buttonLoad.Enabled);
			// Waits at most four minutes. DoEvents lets the form handle its pending messages while
			// this thread waits, which a plain sleep would not.
			DateTime dtEnd = DateTime.Now.AddMinutes(4);
			while (!buttonLoad.Enabled && DateTime.Now < dtEnd)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			ListBox.ObjectCollection messages = ControllerFixture.Field<ListBox>(form, "listBoxMessages").Items;
			string strMessages = string.Join("\n", messages.Cast<object>());
			form.Close();

			// The last message reports success. The joined messages are given as the failure text,
			// so a failure shows the whole log.
			Assert.True(strMessages.EndsWith("The new server is loaded onto 127.0.0.1"), strMessages);
			Assert.Equal("new firmware", File.ReadAllText(m_oController.DiskPath("Disk/lec.out")));
			Assert.Equal("new manager", File.ReadAllText(m_oController.DiskPath("Disk/LEC/LocalMgr.exe")));
			Assert.False(File.Exists(m_oController.DiskPath("Disk/LEC/LocalMgrX.exe")));
			Assert.Equal("new library", File.ReadAllText(m_oController.DiskPath("Disk/LEC/LecLib.dll")));
			string strMerged = File.ReadAllText(m_oController.DiskPath("Disk/LEC/Config/LECControlConfig.xml"));
			Assert.Contains("<LensFile>Lens160</LensFile>", strMerged);
			// The merged control file keeps the old LensFile and AxisDACRange. The new
			// PipelineDelay follows straight after them.
			Assert.Contains("<AxisDACRange>5</AxisDACRange><PipelineDelay>0</PipelineDelay>", strMerged);
			Assert.Equal("old manager", File.ReadAllText(Path.Combine(strBackup, "LocalMgr.exe")));
			// The backup holds the controller's old files unchanged, the old control file word for
			// word.
			Assert.Equal(strOldControl, File.ReadAllText(Path.Combine(strBackup, "Config/LECControlConfig.xml")));
		}
	}
}
