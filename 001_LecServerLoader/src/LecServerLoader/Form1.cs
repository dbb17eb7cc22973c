/*
 * Drives the loader from its window. Search replaces the ECBroadcast client and lists the
 * controller names it returns, and picking a name fills the status box and Target IP address. Load
 * copies the field values and runs LoadServer on a background thread. That thread stops the old
 * server over telnet, backs it up through LoaderFTP, merges the config, uploads the new files and
 * starts the new server. DisplayMsg and WaitRestart move their control updates onto the UI thread,
 * and Cancel reaches the running load through m_oLoaderFTP.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CalriNoLecSupport;

namespace LecServerLoader
{
	/// <summary>
	/// The loader's window: Search finds the controllers, Load puts the new server onto the one in
	/// Target IP address.
	/// </summary>
	public partial class Form1 : Form
	{
		/// <summary>
		/// Follows the Point-to-point check box and is set in checkBoxPointToPoint_CheckedChanged.
		/// </summary>
		public bool m_bPointToPointNet;
		/// <summary>
		/// Null until the first Search; each Search detaches it and makes a new one, and the list's
		/// selection handler and OnFormClosed use it.
		/// </summary>
		private ECBroadcast m_oBroadcast;
		/// <summary>
		/// Null until the first Load; LoadServer makes a new one on the worker thread each time,
		/// and Cancel reads it from the UI thread.
		/// </summary>
		private LoaderFTP m_oLoaderFTP;

		public Form1()
		{
			InitializeComponent();
		}

		public string LocalIPAddress
		{
			get { return textBoxLocalIP.Text; }
		}

		public string TargetIPAddress
		{
			get { return textBoxTargetIP.Text; }
		}

		/// <summary>
		/// When called from the worker thread, Invoke re-enters this method on the UI thread and
		/// waits until it has run, so control updates happen only there.
		/// </summary>
		public void DisplayMsg(string pstrMsg)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<string>(DisplayMsg), pstrMsg);
				return;
			}
			// The whole message is logged once, but each '\n'-separated piece becomes its own row,
			// e.g. "a\nb" adds two rows.
			ECUtils.LogWrite(pstrMsg);
			foreach (string strLine in pstrMsg.Split('\n'))
				listBoxMessages.Items.Add(strLine);
			// Scrolls so the newest row shows.
			listBoxMessages.TopIndex = listBoxMessages.Items.Count - 1;
		}

		/// <summary>
		/// Waits for the controller to come back, one progress step a second.
		/// </summary>
		public void WaitRestart(int piSeconds)
		{
			// Each second adds one Step (1) of the bar's Maximum (100), so a 30-second wait fills
			// 30 of 100, and PerformStep stops at the Maximum.
			DisplayMsg("Waiting " + piSeconds + " seconds for the controller to restart.");
			for (int i = 0; i < piSeconds; i++)
			{
				Thread.Sleep(1000);
				if (InvokeRequired)
					Invoke(new MethodInvoker(progressBar1.PerformStep));
				else
					progressBar1.PerformStep();
			}
		}

		private void buttonSearch_Click(object sender, EventArgs e)
		{
			if (m_oBroadcast != null)
				m_oBroadcast.Detach();
			m_oBroadcast = new ECBroadcast(LocalIPAddress);
			listBoxControllers.Items.Clear();
			int iCount;
			string strList;
			// The search runs on the UI thread, so the window does not respond until it returns.
			Cursor = Cursors.WaitCursor;
			m_oBroadcast.SearchEC1000s(out iCount, out strList, 3);
			Cursor = Cursors.Default;
			if (iCount == 0)
			{
				DisplayMsg("No EC1000 controller found.");
				return;
			}
			// The names come as one ';'-separated string, and the count shown is iCount as
			// returned rather than the number of rows.
			listBoxControllers.Items.AddRange(strList.Split(';'));
			DisplayMsg(iCount + " EC1000 controller(s) found.");
		}

		private void listBoxControllers_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedItem is null when the selection is cleared, e.g. by Items.Clear in Search.
			if (listBoxControllers.SelectedItem == null)
				return;
			string strName = listBoxControllers.SelectedItem.ToString();
			string strInfo;
			// The out text is not used: the versions and the address are read from m_oBroadcast
			// right after this call, so they belong to the name just read.
			m_oBroadcast.ReadSysInfo(strName, out strInfo);
			DisplayMsg(strName + ": server version " + m_oBroadcast.strCurrServerVer + ", FPGA version " + m_oBroadcast.strCurrFpgaVer);
			// Overwrites whatever was typed in Target IP address.
			textBoxTargetIP.Text = m_oBroadcast.strCurrECAddress;
			m_oBroadcast.ReadStatInfo(strName, out strInfo);
			textBoxStatus.Text = strInfo;
		}

		private void checkBoxPointToPoint_CheckedChanged(object sender, EventArgs e)
		{
			m_bPointToPointNet = checkBoxPointToPoint.Checked;
		}

		private void buttonLoad_Click(object sender, EventArgs e)
		{
			if (textBoxNewServer.Text.Length == 0 || textBoxBackup.Text.Length == 0)
			{
				DisplayMsg("ERROR: enter the new server folder and the backup folder.");
				return;
			}
			// Stays disabled until the worker ends, so this button starts one load at a time.
			buttonLoad.Enabled = false;
			progressBar1.Value = 0;
			// The field values are copied here, on the UI thread, before the worker starts.
			string strNewServer = textBoxNewServer.Text;
			string strBackup = textBoxBackup.Text;
			string strUserName = textBoxUserName.Text;
			string strPassword = textBoxPassword.Text;
			Thread oThread = new Thread(() =>
			{
				try
				{
					LoadServer(strNewServer, strBackup, strUserName, strPassword);
				}
				catch (Exception oException)
				{
					// Any exception from the load ends up here as one ERROR line, and the button
					// is re-enabled either way.
					DisplayMsg("ERROR: " + oException.Message);
				}
				Invoke(new MethodInvoker(() => buttonLoad.Enabled = true));
			});
			// A background thread does not keep the process alive after the window closes.
			oThread.IsBackground = true;
			oThread.Start();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// Has no effect before a load has made m_oLoaderFTP.
			if (m_oLoaderFTP != null)
				m_oLoaderFTP.AbortMoveFile();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (m_oBroadcast != null)
				m_oBroadcast.Detach();
			base.OnFormClosed(e);
		}

		/// <summary>
		/// Stops the old server, backs it up, merges the old config values into the new config
		/// files, uploads the new server and starts it.
		/// </summary>
		private void LoadServer(string pstrNewServer, string pstrBackup, string pstrUserName, string pstrPassword)
		{
			// Credentials are passed only when a user name is entered.
			LoaderTelnet oLoaderTelnet = new LoaderTelnet(this);
			m_oLoaderFTP = new LoaderFTP(this);
			if (pstrUserName.Length > 0)
			{
				oLoaderTelnet.Authenticate(pstrUserName, pstrPassword);
				m_oLoaderFTP.Authenticate(pstrUserName, pstrPassword);
			}

			DisplayMsg("Stopping the old server on " + TargetIPAddress);
			// Port 23 is the telnet port; a failed stop returns before any file is moved.
			if (!oLoaderTelnet.TelnetStopOldServer(TargetIPAddress, 23))
			{
				DisplayMsg("ERROR: the old server could not be stopped.");
				return;
			}

			DisplayMsg("Backing up the old server into " + pstrBackup);
			string strBackupConfig = Path.Combine(pstrBackup, "Config");
			Directory.CreateDirectory(strBackupConfig);
			// With ||, the config backup runs only if the server backup returned ERR_OK.
			if (Failed(m_oLoaderFTP.MoveDir(pstrBackup, (int)LoaderFTP.RemoteLocation.Server, true, true), "backing up the server files")
				|| Failed(m_oLoaderFTP.MoveDir(strBackupConfig, (int)LoaderFTP.RemoteLocation.Config, true, true), "backing up the config files"))
				return;

			DisplayMsg("Merging the old config values into the new config files");
			string strStatus = "";
			// A failed merge only shows strStatus, and the load goes on.
			if (!new ConfigFiles().MergeConfigFiles(pstrNewServer, pstrBackup, ref strStatus))
				DisplayMsg(strStatus);

			// The load goes on when the old config folder can't be cleared.
			Failed(m_oLoaderFTP.ManageFiles((int)LoaderFTP.RemoteLocation.Server, "Config", "", (uint)Server.actionType.jaDELETEDIR), "clearing the old config folder");

			DisplayMsg("Uploading the new server");
			// Takes only the top-level files of the folder: lec.out goes to the Firmware location
			// and the rest to Server, and any failed upload returns with the new server not
			// started.
			foreach (string strFile in Directory.GetFiles(pstrNewServer))
			{
				string strName = Path.GetFileName(strFile);
				// TelnetStartNewServer renames LocalMgrX.exe back to LocalMgr.exe
				string strRemote = (strName == "LocalMgr.exe") ? "LocalMgrX.exe" : strName;
				LoaderFTP.RemoteLocation location = (strName == "lec.out") ? LoaderFTP.RemoteLocation.Firmware : LoaderFTP.RemoteLocation.Server;
				if (Failed(m_oLoaderFTP.MoveFile(strFile, strRemote, (int)location, false, true), "uploading " + strName))
					return;
			}
			// Takes only *.xml; if there is no Config subfolder, GetFiles throws and the worker's
			// catch shows the ERROR.
			foreach (string strFile in Directory.GetFiles(Path.Combine(pstrNewServer, "Config"), "*.xml"))
			{
				string strName = Path.GetFileName(strFile);
				if (Failed(m_oLoaderFTP.MoveFile(strFile, strName, (int)LoaderFTP.RemoteLocation.Config, false, true), "uploading Config/" + strName))
					return;
			}

			DisplayMsg("Starting the new server");
			oLoaderTelnet.TelnetStartNewServer(TargetIPAddress, 23);
			DisplayMsg("The new server is loaded onto " + TargetIPAddress);
		}

		// Shows a result that is not ERR_OK.
		private bool Failed(uint puiResult, string pstrWhat)
		{
			// Casting to mErrs prints the enum name, e.g. ERR_UNKNOWN_DIR, or the bare number for
			// a value the enum lacks.
			if (puiResult == (uint)Server.mErrs.ERR_OK)
				return false;
			DisplayMsg("ERROR: " + pstrWhat + " failed: " + (Server.mErrs)puiResult);
			return true;
		}
	}
}
