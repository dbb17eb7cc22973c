/*
 * Defines the numeric result codes this loader uses for success and for each kind of failure.
 */
namespace LecServerLoader
{
    public enum RetErr
    {
        Success = 0,
        Error_AccessDenied = 1,
        Error_CommunicationLink = 2,
        Error_NotConnected = 3,
        /// <summary>
        /// Values 4 to 8 have no name, so casting an int in that range gives an unnamed RetErr
        /// value.
        /// </summary>
        Error_InvalidParameter = 9,    // Value has wrong type, is out of bounds, or similar
        Error_Network = 10,
        Error_DataNotFound = 11,
        Error_PathNotFound = 12,
        Error_Access = 13,
        Error_LocalAccess = 14,
        Error_DataUnknown = 15,
        Error_EventHandling = 16,
        Error_NotAvailable = 17,
        Error_CancelByUser = 18,
        Error_Aborting = 19,
        Error_Aborted = 20,
        Error_LicenseUnavailable = 21,
        Error_LicenseAccessDenied = 22,
        Error_Exception = 23,
        Error_Timeout = 24,
        Error_NoData = 25,
        Error_DataExists = 26,
        Error_LaserFile = 27,
        Error_RemoteAccess = 28,
        Error_StateError = 29,
        Error_NotFound = 30,
        Buffer_Full = 31
    };
}
