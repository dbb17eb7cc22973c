using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using LecServerLoader;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Runs the controller stand-in (stubs/ec1000/ec1000.py) on 127.0.0.1 over a temporary disk.
	/// </summary>
	public class ControllerFixture : IDisposable
	{
		public const string Name = "EC1000-T";
		public const string User = "lec";
		public const string Password = "secret";
		public readonly string Root = NewDir();
		private readonly Process m_oProcess;

		public ControllerFixture()
		{
			string strScript = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/ec1000/ec1000.py"));
			m_oProcess = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format(
				"\"{0}\" \"{1}\" --name {2} --aver 2.1.0 --fpga 3.4 --port 5001 --user {3} --password {4}",
				strScript, Root, Name, User, Password)) { UseShellExecute = false });
			// Each port is tried up to 101 times, 100 ms apart (about ten seconds). After the last
			// failure the SocketException is rethrown, so the fixture fails rather than handing
			// out a controller that is not listening.
			foreach (int iPort in new int[] { 21, 23 })
			{
				for (int i = 0; ; i++)
				{
					try
					{
						new TcpClient("127.0.0.1", iPort).Close();
						break;
					}
					catch (SocketException)
					{
						if (i == 100)
							throw;
						Thread.Sleep(100);
					}
				}
			}
		}

		/// <summary>
		/// A file or folder on the controller's disk.
		/// </summary>
		public string DiskPath(string pstrPath)
		{
			return Path.Combine(Root, pstrPath);
		}

		/// <summary>
		/// Empties the disk and writes the given files, path and text in turn.
		/// </summary>
		public void ResetDisk(params string[] pstrFiles)
		{
			// Only folders under Root are removed; files at Root's top level stay. The two folders
			// are then recreated empty, before the given files are written.
			foreach (string strDir in Directory.GetDirectories(Root))
				Directory.Delete(strDir, true);
			Directory.CreateDirectory(DiskPath("Disk/LEC/Config"));
			Directory.CreateDirectory(DiskPath("Windows"));
			WriteFiles(Root, pstrFiles);
		}

		public void Dispose()
		{
			m_oProcess.Kill();
			m_oProcess.WaitForExit();
			Directory.Delete(Root, true);
		}

		public static string NewDir()
		{
			string strDir = Path.Combine(Path.GetTempPath(), "ec1000-" + Path.GetRandomFileName());
			Directory.CreateDirectory(strDir);
			return strDir;
		}

		public static void WriteFiles(string pstrDir, params string[] pstrFiles)
		{
			// The array holds pairs, a path relative to pstrDir and then its text, so its length
			// must be even.
			for (int i = 0; i < pstrFiles.Length; i += 2)
			{
				string strFile = Path.Combine(pstrDir, pstrFiles[i]);
				// Parent folders are created first, so a nested path such as
				// "Disk/LEC/Config/a.xml" can be written into an empty disk.
				Directory.CreateDirectory(Path.GetDirectoryName(strFile));
				File.WriteAllText(strFile, pstrFiles[i + 1]);
			}
		}

		/// <summary>
		/// A CONTROL config file naming the lens file, with an AxisDACRange value.
		/// </summary>
		public static string ControlXml(string pstrLensFile, int piAxisDACRange, string pstrExtra)
		{
			// pstrExtra lands after AxisDACRange, just before the closing Data tag, so a test can
			// add more elements to the config.
			return "<?xml version=\"1.0\"?>\r\n<Data type=\"ControlConfigData\" version=\"1.0\">\r\n"
				+ "\t<CorrFile1>NoCorrection</CorrFile1>\r\n\t<CorrFile2>NoCorrection</CorrFile2>\r\n"
				+ "\t<LaserFile>laser00</LaserFile>\r\n\t<LensFile>" + pstrLensFile + "</LensFile>\r\n"
				+ "\t<UserFile>LecUser</UserFile>\r\n\t<PerformanceFile>GlobalConfig</PerformanceFile>\r\n"
				+ "\t<AxisDACRange>" + piAxisDACRange + "</AxisDACRange>" + pstrExtra + "\r\n</Data>";
		}

		/// <summary>
		/// A loader window aimed at the stand-in; its fields are set as a user would.
		/// </summary>
		public static Form1 NewForm()
		{
			Form1 form = new Form1();
			Field<System.Windows.Forms.TextBox>(form, "textBoxLocalIP").Text = "127.0.0.1";
			Field<System.Windows.Forms.TextBox>(form, "textBoxTargetIP").Text = "127.0.0.1";
			return form;
		}

		public static T Field<T>(Form1 poForm, string pstrName)
		{
			// Reads a private instance field by name. A misspelt name makes GetField return null,
			// and the following GetValue call then throws.
			return (T)typeof(Form1).GetField(pstrName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(poForm);
		}
	}

	[CollectionDefinition("Controller")]
	public class ControllerCollection : ICollectionFixture<ControllerFixture>
	{
	}
}
