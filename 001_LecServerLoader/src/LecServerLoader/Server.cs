namespace LecServerLoader
{
	/// <summary>
	/// The action types and the result codes of LoaderFTP's calls on the controller's server.
	/// </summary>
	public class Server
	{
		public enum actionType
		{
			jaDELETE = LoaderFTP.jaDELETE,
			jaRENAME = LoaderFTP.jaRENAME,
			jaDELETEDIR = LoaderFTP.jaDELETEDIR
		};

		public enum mErrs
		{
			ERR_OK = (int)RetErr.Success,
			ERR_UNABLE_TO_CONNECT = (int)RetErr.Error_NotConnected,
			ERR_UNKNOWN_DIR = (int)RetErr.Error_PathNotFound,
			ERR_UNABLE_TO_EXECUTE_COMMAND = (int)RetErr.Error_Exception,
			ERR_TARGET_FILE_EXISTS = (int)RetErr.Error_DataExists,
			ERR_TARGET_FILE_NOT_FOUND = (int)RetErr.Error_NotFound,
			ERR_FAILED_TO_MOVE_FILE = (int)RetErr.Error_RemoteAccess
		};
	}
}
