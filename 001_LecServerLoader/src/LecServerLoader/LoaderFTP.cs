/*
 * Copies files between this machine and a target device over FTP, and deletes or renames files on
 * that device. Each public operation opens its own passive connection, using the addresses held by
 * Form1 and the credentials last given to Authenticate. It then moves to one of several fixed
 * remote folders found through GetRemoteLocation, checks that folder's listing, acts, and
 * disconnects. MoveFile and MoveDir keep their open connection in moveFileConnection so that
 * AbortMoveFile can abort a transfer while it runs, and they clear it on every exit after
 * connecting. Results come back as Server.mErrs codes cast to uint, and problems are also reported
 * through Form1.DisplayMsg.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CalriNoLecSupport;

namespace LecServerLoader
{
	/// <summary>
	/// Summary description for LoaderFTP.
	/// Implements FTP for moving files
	/// </summary>
	public class LoaderFTP
	{
		/// <summary>
		/// Callers pass these as the int targetLocation and GetRemoteLocation matches them; Drive
		/// has no case there, so it gives an empty path and the callers return ERR_UNKNOWN_DIR.
		/// </summary>
		public enum RemoteLocation
		{
			Drive,
			JobFlash,	// internal flash
			JobUSB,		// external USB
			Fonts,
			Config,
			Server,
			Firmware,
			Server2,
			Config2
		};

		public const int jaDELETE   = 0;
		public const int jaRENAME   = 1;
		public const int jaDELETEDIR = 2;

		/// <summary>
		/// Holds the connection of a MoveFile or MoveDir call in progress, or null; only
		/// AbortMoveFile reads it.
		/// </summary>
		private CalriNo.FTP.FtpConnection moveFileConnection;

		/// <summary>
		/// Used until Authenticate replaces them; they are read each time a connection is built, so
		/// a change applies from the next call on.
		/// </summary>
		private string strUsername = "anonymous";
		private string strPassword = "anonymous";
		private string FirmwarePath;
		private string ServerCodePath;
		private string Server2CodePath;
		private string ConfigFilesPath;
		private string Config2FilesPath;
		private string JobRemoteInternalPath;
		private string JobRemoteExternalPath;
		private string FontPath;

		/// <summary>
		/// Relative tails that the constructor joins under "\\Disk"; GetRemoteLocation later turns
		/// the backslashes into '/'.
		/// </summary>
		private readonly string JobDefaultInternalPath = "\\LEC\\Jobs";
		private readonly string JobDefaultExternalPath = "\\USBFlash\\LEC\\Jobs";
		private readonly string FontDefaultPath = "\\LEC\\Fonts";

		private Form1 oForm1;

		public LoaderFTP(Form1 f)
		{
			oForm1 = f;

			// Example: JobRemoteExternalPath becomes "\\Disk\\USBFlash\\LEC\\Jobs", which is sent
			// to the server as "/Disk/USBFlash/LEC/Jobs".
			FirmwarePath = "\\Disk";
			ServerCodePath = "\\Disk\\LEC";
			Server2CodePath = "\\Disk\\LEC2";
			ConfigFilesPath = "\\Disk\\LEC\\Config";
			Config2FilesPath = "\\Disk\\LEC2\\Config";
			FontPath = "\\Disk" + FontDefaultPath;
			JobRemoteInternalPath = "\\Disk" + JobDefaultInternalPath;
			JobRemoteExternalPath = "\\Disk" + JobDefaultExternalPath;
		}

		public void Authenticate(string pstrUsername, string pstrPassword)
		{
			strUsername = pstrUsername;
			strPassword = pstrPassword;
		}

		/// <summary>
		/// Does nothing when no MoveFile or MoveDir call holds a connection; ManageFiles never
		/// stores its connection here, so its work cannot be aborted this way.
		/// </summary>
		public void AbortMoveFile()
		{
			if (moveFileConnection != null)
			{
				moveFileConnection.Abort();
			}
		}

		/// <summary>
		/// True only for a non-empty name that has no character from the platform's invalid file
		/// name set and is not "." or ".."; for example "sub/x.txt" is false because '/' is in that
		/// set.
		/// </summary>
		private static bool IsPlainFileName(string name)
		{
			return !string.IsNullOrEmpty(name)
				&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
				&& name != "." && name != "..";
		}

		/// <summary>
		/// Maps a RemoteLocation value to a server path with '/' separators; for example Fonts
		/// gives "\\Disk\\LEC\\Fonts", returned as "/Disk/LEC/Fonts".
		/// </summary>
		private string GetRemoteLocation(int targetLocation)
		{
			string remotePath;

			switch (targetLocation)
			{
				case (int)RemoteLocation.Firmware:
					remotePath = FirmwarePath.Replace("\\", "/");
					break;

				case (int)RemoteLocation.Server:
					remotePath = ServerCodePath.Replace("\\", "/");
					break;

				case (int)RemoteLocation.Server2:
					remotePath = Server2CodePath.Replace("\\", "/");
					break;

				case (int)RemoteLocation.Config:
					remotePath = ConfigFilesPath.Replace("\\", "/");
					break;

				case (int)RemoteLocation.Config2:
					remotePath = Config2FilesPath.Replace("\\", "/");
					break;

				case (int)RemoteLocation.Fonts:
					remotePath = FontPath.Replace("\\", "/");
					break;

				case (int)RemoteLocation.JobFlash:
					remotePath = JobRemoteInternalPath.Replace("\\", "/");
					break;

				case (int)RemoteLocation.JobUSB:
					remotePath = JobRemoteExternalPath.Replace("\\", "/");
					break;

				// Drive or any out-of-range number lands here, and the empty string is the signal
				// that every caller tests with Length == 0.
				default:
					oForm1.DisplayMsg("ERROR: FTP invalid target location.");
					remotePath = "";
					break;
			}

			return remotePath;
		}
		
		/// <summary>
		/// Deletes a file, deletes a folder's files and then the folder, or renames a file inside
		/// the chosen remote folder. Every exit after connecting disconnects, and exceptions are
		/// turned into ERR_UNABLE_TO_EXECUTE_COMMAND.
		/// </summary>
		public uint ManageFiles(int targetLocation, string pstrCurrentStorageName, string pstrNewStorageName, uint puiActionType)
		{
			CalriNo.FTP.FtpConnection oClient = null;
			try{
				oClient = new CalriNo.FTP.FtpConnection();
				oClient.LocalIPAddress = oForm1.LocalIPAddress;
				oClient.Hostname = oForm1.TargetIPAddress;
				oClient.Username = strUsername;
				oClient.Password = strPassword;
				oClient.Passive = true;
				oClient.Connect();

				if (!oClient.IsConnected)
				{
					oForm1.DisplayMsg("ERROR: FTP connection failed.");
					return (uint)Server.mErrs.ERR_UNABLE_TO_CONNECT;
				}

				int i;
				string remotePath = GetRemoteLocation(targetLocation);
				if (remotePath.Length == 0)
				{
					oClient.Disconnect();
					return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
				}

				// ChangeWorkDir's outcome is judged by where the client ends up: if WorkDir does
				// not then equal remotePath, the folder is taken as missing. The change is skipped
				// when the client already starts there.
				if (remotePath.CompareTo(oClient.WorkDir) != 0)
				{
					// change father first, then downward
					oClient.ChangeWorkDir(remotePath);
					if (remotePath.CompareTo(oClient.WorkDir) != 0)
					{
						oClient.Disconnect();
						oForm1.DisplayMsg("WARNING: FTP target path not found. " + remotePath);
						return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
					}
				}

				// Action values other than delete file and delete folder all fall through to the
				// rename branch, which uses pstrNewStorageName.
				if (puiActionType == (uint)Server.actionType.jaDELETE)
				{	// delete a file
					oClient.Delete(pstrCurrentStorageName);
					ECUtils.LogWrite("Deleting file: " + oClient.WorkDir + "/" + pstrCurrentStorageName);
				}
				else if (puiActionType == (uint)Server.actionType.jaDELETEDIR)
				{	// delete a directory and all its contents
					// Example: with Config and "old", pathDir is "/Disk/LEC/Config/old", and the
					// same WorkDir comparison confirms the move into it.
					string pathDir = remotePath + "/" + pstrCurrentStorageName;
					oClient.ChangeWorkDir(pathDir);
					if (pathDir.CompareTo(oClient.WorkDir) != 0)
					{
						oClient.Disconnect();
						oForm1.DisplayMsg("WARNING: FTP target path not found. " + pathDir);
						return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
					}

					if (oClient.GetList())
					{
						CalriNo.FTP.FileItem[] oFileDirInfo;
						oFileDirInfo = oClient.GetDirectoryListing();
						if (oFileDirInfo != null && oFileDirInfo.Length > 0)
						{
							for (i = 0;  i < oFileDirInfo.Length;  i++)
							{
								// Only plain files are deleted and nested directories are left in
								// place; each deleted file advances the progress bar one step and
								// repaints the form.
								if (!oFileDirInfo[i].IsDirectory)
								{
									oClient.Delete(oFileDirInfo[i].FileTitle);
									ECUtils.LogWrite("Deleting file: " + oClient.WorkDir + "/" + oFileDirInfo[i].FileTitle);
									oForm1.progressBar1.PerformStep();
									oForm1.Refresh();								
								}
							}
						}
					}

					// Returns to the parent first because DeleteDirectory is given the bare folder
					// name, which is resolved against the working directory.
					oClient.ChangeWorkDir(remotePath);
					if (remotePath.CompareTo(oClient.WorkDir) != 0)
					{
						oClient.Disconnect();
						oForm1.DisplayMsg("WARNING: FTP target path not found. " + remotePath);
						return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
					}
					oClient.DeleteDirectory(pstrCurrentStorageName);
				}
				else
				{	// rename file
					ECUtils.LogWrite("Renaming file: " + oClient.WorkDir + "/" + pstrCurrentStorageName);
					oClient.Rename(pstrCurrentStorageName, pstrNewStorageName);
				}


				oClient.Disconnect();

				return (uint)Server.mErrs.ERR_OK;
			}
			catch (Exception oException)
			{
				// Logs the message and the full exception, disconnects if a client was created,
				// and falls through to ERR_UNABLE_TO_EXECUTE_COMMAND.
				ECUtils.LogWrite("Loader.ManageFiles() - Exception =  " + oException.Message);
				ECUtils.LogWrite(oException.ToString());
				if (oClient != null)
					oClient.Disconnect();
			}
			// fall through
			return (uint)Server.mErrs.ERR_UNABLE_TO_EXECUTE_COMMAND;
		}


		/// <summary>
		/// Transfers one file: pstrRemote is a bare name inside the remote folder and pstrLocal is
		/// the local path. A download requires the folder and the file to exist; an upload builds
		/// the folder if needed and refuses to replace an existing file unless pbOverwrite is set.
		/// </summary>
		public uint MoveFile(string pstrLocal, string pstrRemote, int targetLocation, 
							  bool pbDownload, bool pbOverwrite)
		{
			bool bRet = false;
			string remotePath = GetRemoteLocation(targetLocation);
			if (remotePath.Length == 0)
				return (uint)Server.mErrs.ERR_UNKNOWN_DIR;

			CalriNo.FTP.FtpConnection oClient = new CalriNo.FTP.FtpConnection();
			oClient.LocalIPAddress = oForm1.LocalIPAddress;
			oClient.Hostname = oForm1.TargetIPAddress;
			oClient.Username = strUsername;
			oClient.Password = strPassword;
			oClient.Passive = true;
			oClient.Connect();

			if (! oClient.IsConnected)
			{
				oForm1.DisplayMsg("ERROR: FTP connection failed.");
				return (uint)Server.mErrs.ERR_UNABLE_TO_CONNECT;
			}
			// Stored only after a successful connect, so AbortMoveFile can reach this transfer
			// from here until the matching reset to null.
			moveFileConnection = oClient;

			if (remotePath.CompareTo(oClient.WorkDir) != 0)
			{
				// change father first, then downward
				oClient.ChangeWorkDir(remotePath);
				if (remotePath.CompareTo(oClient.WorkDir) != 0)
				{
					// A download cannot proceed without the folder, whereas an upload goes on to
					// create it.
					if (pbDownload)
					{
						// trying to read and cannot find so failure
						oClient.Disconnect();
						moveFileConnection = null;
						oForm1.DisplayMsg("WARNING: FTP target move file path not found. " + remotePath);
						return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
					}

					// trying to write, so create file path on target.
					string pathDir = "";
					// Builds the path from the root one segment at a time. "/Disk/LEC" splits into
					// "", "Disk" and "LEC"; the empty piece is skipped, and after each MakeDir and
					// ChangeWorkDir, WorkDir must equal "/Disk" and then "/Disk/LEC".
					oClient.ChangeWorkDir("/");
					string[] pathSplit = remotePath.Split('/');
					foreach(string pathItem in pathSplit)
					{
						if (pathItem.CompareTo("") != 0)
						{
							oClient.MakeDir(pathItem);
							oClient.ChangeWorkDir(pathItem);
							pathDir = pathDir + "/" + pathItem;
							if (pathDir.CompareTo(oClient.WorkDir) != 0)
							{
								oClient.Disconnect();
								moveFileConnection = null;
								oForm1.DisplayMsg("WARNING: FTP target move file path not found. " + remotePath);
								return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
							}
						}
					}

					// check it's the correct dir we are in
					if (remotePath.CompareTo(oClient.WorkDir) != 0)
					{
						oClient.Disconnect();
						moveFileConnection = null;
						oForm1.DisplayMsg("WARNING: FTP target move file path not found." + remotePath);
						return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
					}
				}
			}

			// A failed GetList is treated like an empty folder: downloads stop with
			// ERR_TARGET_FILE_NOT_FOUND and uploads continue.
			if (oClient.GetList())
			{
				CalriNo.FTP.FileItem[] oFileDirInfo;
				oFileDirInfo = oClient.GetDirectoryListing();
				if (oFileDirInfo != null && oFileDirInfo.Length > 0)
				{
					// directory is not empty
					bool fileInDirList = false;
					for (int i = 0;  i < oFileDirInfo.Length;  i++)
					{
						// The match must be an exact, case-sensitive name on a non-directory
						// entry; a subfolder with the same name does not count.
						if (!oFileDirInfo[i].IsDirectory && oFileDirInfo[i].FileTitle.CompareTo(pstrRemote) == 0)
						{
							fileInDirList = true;
							break;
						}
					}

					// When the file exists and this is a download, or an upload with pbOverwrite
					// set, the code falls through to the transfer.
					if (fileInDirList)
					{
						// OK we are going to overrite existing file
						if (!pbDownload && !pbOverwrite)
						{
							// but we are not allowed to so abort
							oClient.Disconnect();
							moveFileConnection = null;
							oForm1.DisplayMsg("ERROR: FTP target move file exist but overwrite not selected.");
							return (uint)Server.mErrs.ERR_TARGET_FILE_EXISTS;
						}
					}
					else
					{
						if (pbDownload)
						{
							// OK we want to download so the file needs to exist because if missing we error
							oClient.Disconnect();
							moveFileConnection = null;
							oForm1.DisplayMsg("WARNING: FTP target move file not found." + remotePath);
							return (uint)Server.mErrs.ERR_TARGET_FILE_NOT_FOUND;
						}
					}
				}
				else
				{
					// empty directory so cannot download
					if (pbDownload)
					{
						oClient.Disconnect();
						moveFileConnection = null;
						oForm1.DisplayMsg("WARNING: FTP target download move file not found.");
						return (uint)Server.mErrs.ERR_TARGET_FILE_NOT_FOUND;
					}
				}
			}
			else
			{
				// empty directory so cannot download
				if (pbDownload)
				{
					oClient.Disconnect();
					moveFileConnection = null;
					oForm1.DisplayMsg("WARNING: FTP target download move file not found.");
					return (uint)Server.mErrs.ERR_TARGET_FILE_NOT_FOUND;
				}
			}


			// The DownloadFile and UploadFile calls take their arguments in opposite orders,
			// remote then local for a download and local then remote for an upload.
			if (pbDownload)
			{
				ECUtils.LogWrite("Downloading file: " + oClient.WorkDir + "/" + pstrRemote);
				bRet = oClient.DownloadFile(pstrRemote, pstrLocal);
			}
			else
			{
				ECUtils.LogWrite("UpLoading file: " + oClient.WorkDir + "/" + pstrRemote);
				bRet = oClient.UploadFile(pstrLocal, pstrRemote);
			}
			if (bRet)
				ECUtils.LogWrite(" SUCCESS");
			else
				ECUtils.LogWrite(" FAILED");

			oClient.Disconnect();
			moveFileConnection = null;
			// A failed transfer still disconnects and clears moveFileConnection before returning
			// ERR_FAILED_TO_MOVE_FILE.
			if (!bRet)
				return (uint)Server.mErrs.ERR_FAILED_TO_MOVE_FILE;

			return (uint)Server.mErrs.ERR_OK;
		}


		/// <summary>
		/// A download moves every plain file in the remote folder into pstrLocalPath; an upload
		/// moves every file in pstrLocalPath into the remote folder. The result reflects the final
		/// file only.
		/// </summary>
		public uint MoveDir(string pstrLocalPath, int targetLocation, 
							 bool pbDownload, bool pbOverwrite)
		{
			// Holds only the result of the latest transfer and starts as false, so a call that
			// moves no file at all returns ERR_FAILED_TO_MOVE_FILE.
			bool bRet = false;
			string remotePath = GetRemoteLocation(targetLocation);
			if (remotePath.Length == 0)
				return (uint)Server.mErrs.ERR_UNKNOWN_DIR;

			CalriNo.FTP.FtpConnection oClient = new CalriNo.FTP.FtpConnection();
			oClient.LocalIPAddress = oForm1.LocalIPAddress;
			oClient.Hostname = oForm1.TargetIPAddress;
			oClient.Username = strUsername;
			oClient.Password = strPassword;
			oClient.Passive = true;
			oClient.Connect();

			if (! oClient.IsConnected)
			{
				oForm1.DisplayMsg("ERROR: FTP commection failed.");
				return (uint)Server.mErrs.ERR_UNABLE_TO_CONNECT;
			}
			moveFileConnection = oClient;

			if (remotePath.CompareTo(oClient.WorkDir) != 0)
			{
				// change father first, then downward
				oClient.ChangeWorkDir(remotePath);
				if (remotePath.CompareTo(oClient.WorkDir) != 0)
				{
					if (pbDownload)
					{
						// trying to read and cannot find so failure
						oClient.Disconnect();
						moveFileConnection = null;
						oForm1.DisplayMsg("WARNING: FTP target move dir not found.");
						return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
					}

					// trying to write, so create file path on target.
					string pathDir = "";
					oClient.ChangeWorkDir("/");
					string[] pathSplit = remotePath.Split('/');
					foreach(string pathItem in pathSplit)
					{
						if (pathItem.CompareTo("") != 0)
						{
							oClient.MakeDir(pathItem);
							oClient.ChangeWorkDir(pathItem);
							pathDir = pathDir + "/" + pathItem;
							if (pathDir.CompareTo(oClient.WorkDir) != 0)
							{
								oClient.Disconnect();
								moveFileConnection = null;
								oForm1.DisplayMsg("WARNING: FTP target move dir not found.");
								return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
							}
						}
					}

					// check it's the correct dir we are in
					if (remotePath.CompareTo(oClient.WorkDir) != 0)
					{
						oClient.Disconnect();
						moveFileConnection = null;
						oForm1.DisplayMsg("WARNING: FTP target move dir not found.");
						return (uint)Server.mErrs.ERR_UNKNOWN_DIR;
					}
				}
			}

			if (oClient.GetList())
			{
				CalriNo.FTP.FileItem[] oFileDirInfo;
				oFileDirInfo = oClient.GetDirectoryListing();
				if (oFileDirInfo != null && oFileDirInfo.Length > 0)
				{
					for (int i = 0;  i < oFileDirInfo.Length;  i++)
					{
						if (!oFileDirInfo[i].IsDirectory)
						{
							// An upload without pbOverwrite stops at the first plain file already
							// in the remote folder, even if no local file has that name, and
							// nothing is uploaded.
							if (!pbDownload && !pbOverwrite)
							{
								oClient.Disconnect();
								moveFileConnection = null;
								oForm1.DisplayMsg("ERROR: FTP Overwrite for existing target files not selected.");
								return (uint)Server.mErrs.ERR_TARGET_FILE_EXISTS;
							}

							if (pbDownload)
							{
								// DOWNLOAD
								if (!IsPlainFileName(oFileDirInfo[i].FileTitle))
								{
									ECUtils.LogWrite("Skipping file with invalid name: " + oClient.WorkDir + "/" + oFileDirInfo[i].FileTitle);
									continue;
								}

								// A remote file named exactly "LocalMgrX.exe" is saved locally as
								// "LocalMgr.exe"; every other file keeps its own name.
								if (oFileDirInfo[i].FileTitle.CompareTo("LocalMgrX.exe") == 0)
									bRet = oClient.DownloadFile(oFileDirInfo[i].FileTitle, pstrLocalPath + "\\LocalMgr.exe");
								else
									bRet = oClient.DownloadFile(oFileDirInfo[i].FileTitle, pstrLocalPath + "\\" + oFileDirInfo[i].FileTitle);
								
								if (bRet)
									ECUtils.LogWrite("SUCCESS Downloading file: " + oClient.WorkDir + "/" + oFileDirInfo[i].FileTitle);

								// Advances once per attempted download, whether or not
								// DownloadFile succeeded.
								oForm1.progressBar1.PerformStep();
								oForm1.Refresh();
							}
						}
					}
				}
				else
				{
					// empty directory so cannot download
					if (pbDownload)
					{
						oClient.Disconnect();
						moveFileConnection = null;
						oForm1.DisplayMsg("ERROR: FTP files to download do not exist in target.");
						return (uint)Server.mErrs.ERR_TARGET_FILE_NOT_FOUND;
					}
				}
			}
			else
			{
				// empty directory so cannot download
				if (pbDownload)
				{
					oClient.Disconnect();
					moveFileConnection = null;
					oForm1.DisplayMsg("ERROR: FTP files to download do not exist in target.");
					return (uint)Server.mErrs.ERR_TARGET_FILE_NOT_FOUND;
				}
			}

			// Runs only after the listing check has passed. It sends the top-level files of
			// pstrLocalPath, each under its own file name, and subfolders are not included.
			if (!pbDownload)
			{
				// UPLOAD
				foreach (string strLocalFile in Directory.GetFiles(pstrLocalPath))
				{
					bRet = oClient.UploadFile(strLocalFile, Path.GetFileName(strLocalFile));
					if (bRet)
						ECUtils.LogWrite("SUCCESS UpLoading file: " + oClient.WorkDir + "/" + Path.GetFileName(strLocalFile));
				}
			}

			oClient.Disconnect();
			moveFileConnection = null;
			if (!bRet)
				return (uint)Server.mErrs.ERR_FAILED_TO_MOVE_FILE;

			return (uint)Server.mErrs.ERR_OK;
		}
	}
}
