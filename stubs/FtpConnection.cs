// Stand-in for the maker's FTP client (CalriNo.FTP): only the members that LoaderFTP calls,
// handing the work on to FluentFTP.
using System;
using System.Net;
using FluentFTP;
using FluentFTP.Exceptions;

namespace CalriNo.FTP
{
	public class FileItem
	{
		public string FileTitle { get; set; }
		public bool IsDirectory { get; set; }
	}

	public class FtpConnection
	{
		private FtpClient m_oClient;
		private FtpListItem[] m_arListing;
		private volatile bool m_bAbort;

		public string LocalIPAddress { get; set; }
		public string Hostname { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public bool Passive { get; set; }

		/// <summary>
		/// Leaves IsConnected false when it fails.
		/// </summary>
		public void Connect()
		{
			m_oClient = new FtpClient(Hostname, Username, Password);
			m_oClient.Config.DataConnectionType = Passive ? FtpDataConnectionType.PASV : FtpDataConnectionType.PORT;
			if (!string.IsNullOrEmpty(LocalIPAddress))
				m_oClient.Config.SocketLocalIp = IPAddress.Parse(LocalIPAddress);
			try
			{
				m_oClient.Connect();
			}
			catch (Exception)
			{
				m_oClient.Dispose();	// a refused login leaves the socket open
			}
		}

		public bool IsConnected
		{
			get { return m_oClient != null && m_oClient.IsConnected; }
		}

		/// <summary>
		/// The working directory as PWD reports it.
		/// </summary>
		public string WorkDir
		{
			get { return m_oClient.GetWorkingDirectory(); }
		}

		// ChangeWorkDir and MakeDir leave things as they are when they fail: the caller checks
		// WorkDir afterwards.
		public void ChangeWorkDir(string pstrPath)
		{
			try
			{
				m_oClient.SetWorkingDirectory(pstrPath);
			}
			catch (Exception)
			{
			}
		}

		public void MakeDir(string pstrName)
		{
			m_oClient.Execute("MKD " + pstrName);
		}

		public void Delete(string pstrName)
		{
			m_oClient.DeleteFile(pstrName);
		}

		/// <summary>
		/// Removes an empty folder only.
		/// </summary>
		public void DeleteDirectory(string pstrName)
		{
			FtpReply reply = m_oClient.Execute("RMD " + pstrName);
			if (!reply.Success)
				throw new FtpCommandException(reply);
		}

		public void Rename(string pstrName, string pstrNewName)
		{
			m_oClient.Rename(pstrName, pstrNewName);
		}

		/// <summary>
		/// Reads the listing of the working directory for GetDirectoryListing.
		/// </summary>
		public bool GetList()
		{
			try
			{
				m_arListing = m_oClient.GetListing();
				return true;
			}
			catch (Exception)
			{
				m_arListing = null;
				return false;
			}
		}

		public FileItem[] GetDirectoryListing()
		{
			if (m_arListing == null)
				return null;
			FileItem[] arItems = new FileItem[m_arListing.Length];
			for (int i = 0; i < m_arListing.Length; i++)
			{
				arItems[i] = new FileItem();
				arItems[i].FileTitle = m_arListing[i].Name;
				arItems[i].IsDirectory = m_arListing[i].Type == FtpObjectType.Directory;
			}
			return arItems;
		}

		public bool DownloadFile(string pstrRemote, string pstrLocal)
		{
			try
			{
				return m_oClient.DownloadFile(pstrLocal, pstrRemote, FtpLocalExists.Overwrite, FtpVerify.None, CheckAbort) == FtpStatus.Success;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool UploadFile(string pstrLocal, string pstrRemote)
		{
			try
			{
				return m_oClient.UploadFile(pstrLocal, pstrRemote, FtpRemoteExists.Overwrite, false, FtpVerify.None, CheckAbort) == FtpStatus.Success;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Cuts a transfer under way, from another thread: its next progress report fails it.
		/// </summary>
		public void Abort()
		{
			m_bAbort = true;
		}

		private void CheckAbort(FtpProgress poProgress)
		{
			if (m_bAbort)
				throw new OperationCanceledException("FTP transfer aborted");
		}

		public void Disconnect()
		{
			try
			{
				m_oClient.Disconnect();
			}
			catch (Exception)
			{
			}
			m_oClient.Dispose();
		}
	}
}
