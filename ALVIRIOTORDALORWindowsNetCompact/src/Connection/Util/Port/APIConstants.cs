/*
 * Named Win32 error codes and wait-function return values. INFINITE and WAIT_FAILED share
 * 0xFFFFFFFF, and both abandoned values are 0x80.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util.Port
{
	/// <summary>
	/// Summary description for APIConstants.
	/// </summary>
	internal enum APIErrors {
		ERROR_FILE_NOT_FOUND	= 2,
		ERROR_INVALID_NAME		= 123,
		ERROR_ACCESS_DENIED		= 5,
		ERROR_INVALID_HANDLE	= 6 ,
		ERROR_IO_PENDING		= 997
	}

	internal enum APIConstants : uint {
		WAIT_OBJECT_0	 =0x000,
		WAIT_ABANDONED	 =0x080,
		WAIT_ABANDONED_0 =0x080,
		WAIT_FAILED		 =0xFFFFFFFF,
		INFINITE		 =0xFFFFFFFF
	}
}
