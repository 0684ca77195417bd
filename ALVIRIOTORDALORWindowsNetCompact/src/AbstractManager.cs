/*
 * Guards printer-manager operations. Derived classes call assertConnection before an operation. It
 * runs cumulative checks against the shared transporter's latest printer status and throws a
 * PrinterException with a specific ErrorCode on the first failure. The offline and error checks
 * both read the status through transporter.getCurrentPrinterStatus, so transporter must be set
 * before any level above CHECK_OPENED is used. assertFileValidity separately checks an image path
 * and returns its lower-case extension. Construction starts logging, so the log file exists before
 * any check writes to it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Discovery;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Transfer;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter
{
    /// <summary>
    /// Abstract class for PrinterManager
    /// [Assertion functions]
    /// - checkOfflineStatus : Check printer whether it is offline
    /// - checkErrorStatus : Check printer status is error
    /// - assertConnection : Assertion of connection
    /// - assertFileValidity : Assertion of file validity
    /// </summary>
    public abstract class AbstractManager
    {
        private static readonly string TAG = typeof(AbstractManager).Name;

        /// <summary>
        /// Upper size limit in bytes (1024 × 1024). A file of exactly 1048576 bytes still passes,
        /// because assertFileValidity rejects only larger files.
        /// </summary>
        private const int FILE_LENGTH = 1048576;

        /// <summary>
        /// Shared with derived classes; every check here reads the printer status from it, along
        /// with the client address used in log lines.
        /// </summary>
        internal protected Transporter transporter;
        /// <summary>
        /// Read by assertConnection, which requires it to be true for any non-negative level.
        /// </summary>
        protected bool isOpened = false;

        /// <summary>
        /// Levels are cumulative: a level runs its own check plus every lower one. CHECK_ALL (2)
        /// runs the opened, offline and error checks in that order, and CHECK_OFFLINE (1) skips
        /// only the error check.
        /// </summary>
        protected int CHECK_OPENED = 0;
        protected int CHECK_OFFLINE = 1;
        protected int CHECK_ALL = 2;

        /// <summary>
        /// Constructor for AbstractManager
        /// </summary>
        internal AbstractManager()
        {
            // Creates the .0 log file if it is missing, then records a start marker. The marker is
            // an INFO line, so it is written only when the log level has been raised to INFO or
            // higher.
            Logging.setupLogFile();
            Logging.i(TAG, "", "============ Log start ============");
        }

        /// <summary>
        /// Assertion of connection : Check validity or offline or errors of printer
        /// </summary>
        /// <param name="level">Select which parameter checks the printer status</param>
        protected void assertConnection(int level)
        {
            try
            {
                // Check whether connection is valid or not.
                if ((level >= CHECK_OPENED) && (!isOpened))
                {
                    throw new PrinterException(
                        ErrorCode.ERR_NOT_OPENED, "No available connection.");
                }

                // Check offline status.
                if (level >= CHECK_OFFLINE)
                {
                    checkOfflineStatus();
                    // This runs after the offline check, so an offline printer reports ERR_OFFLINE
                    // even when called from the callback thread. Otherwise a call made on the
                    // transporter's callback thread is refused with ERR_INVALID_STATE.
                    if (Thread.CurrentThread.ManagedThreadId == transporter.getCallbackThreadId())
                    {
                        throw new PrinterException(ErrorCode.ERR_INVALID_STATE,
                            "PrinterManager object should not be access in callback body.");
                    }
                }

                // Check errors.
                if (level >= CHECK_ALL)
                {
                    checkErrorStatus();
                }
            }
            catch (PrinterException)
            {
                throw;
            }
        }

        /// <summary>
        /// Check offline status of printer
        /// </summary>
        protected void checkOfflineStatus()
        {
            try
            {
                // A NullReferenceException while reading the status, for example from a null
                // status object, is logged and reported as the same ERR_OFFLINE error, so callers
                // see one code for both cases.
                PrinterStatus printerStatus = transporter.getCurrentPrinterStatus();
                if (printerStatus.GetErrOffline())
                {
                    throw new PrinterException(ErrorCode.ERR_OFFLINE, "Offline error");
                }
            }
            catch (PrinterException ex)
            {
                Logging.w(TAG, transporter.getClientAddress(), ex.Message);
                throw;
            }
            catch (NullReferenceException nrx)
            {
                Logging.w(TAG, transporter.getClientAddress(), nrx.Message);
                throw new PrinterException(ErrorCode.ERR_OFFLINE, "Offline error");
            }
        }

        /// <summary>
        /// Check printer errors
        /// </summary>
        protected void checkErrorStatus()
        {
            // Checks run in a fixed order and the first failure wins: voltage, hardware, head
            // temperature, out of paper, mark paper jam, cover open, battery, then the
            // return-waiting and flash-rewriting states. Each failure carries
            // ERR_PRINTER_STATUS_ERROR and is logged as an error before being rethrown.
            PrinterStatus printerStatus = transporter.getCurrentPrinterStatus();

            try
            {
                if (printerStatus.GetErrVoltage())
                {
                    throw new PrinterException(ErrorCode.ERR_PRINTER_STATUS_ERROR, "Error voltage");
                }

                if (printerStatus.GetErrHardware())
                {
                    throw new PrinterException(ErrorCode.ERR_PRINTER_STATUS_ERROR, "Error hardware");
                }

                if (printerStatus.GetErrHeadTemperature())
                {
                    throw new PrinterException(ErrorCode.ERR_PRINTER_STATUS_ERROR, "Error head temperature");
                }

                if (printerStatus.GetErrOutOfPaper())
                {
                    throw new PrinterException(ErrorCode.ERR_PRINTER_STATUS_ERROR, "Error out of paper");
                }

                // The paper-jam and cover-open reads are wrapped so that a PrinterException with
                // ERR_UNSUPPORTED_METHOD only skips that check. The status error thrown just
                // inside the block has a different code, so it is rethrown.
                try
                {
                    if (printerStatus.GetErrMarkPaperJam())
                    {
                        throw new PrinterException(ErrorCode.ERR_PRINTER_STATUS_ERROR, "Error mark paper jam");
                    }
                }
                catch (PrinterException px)
                {
                    if (px.GetErrorCode() != ErrorCode.ERR_UNSUPPORTED_METHOD)
                    {
                        throw;
                    }
                }

                try
                {
                    if (printerStatus.GetErrCoverOpen())
                    {
                        throw new PrinterException(ErrorCode.ERR_PRINTER_STATUS_ERROR, "Error cover open");
                    }
                }
                catch (PrinterException px)
                {
                    if (px.GetErrorCode() != ErrorCode.ERR_UNSUPPORTED_METHOD)
                    {
                        throw;
                    }
                }

                if (printerStatus.GetErrBattery())
                {
                    throw new PrinterException(ErrorCode.ERR_PRINTER_STATUS_ERROR, "Error battery");
                }

                if (printerStatus.GetStateReturnWaiting())
                {
                    throw new PrinterException(ErrorCode.ERR_PRINTER_STATUS_ERROR, "State return waiting");
                }

                if (printerStatus.GetStateFlashMemoryRewriting())
                {
                    throw new PrinterException(ErrorCode.ERR_PRINTER_STATUS_ERROR, "State flash memory rewriting");
                }
            }
            catch (PrinterException px)
            {
                Logging.e(TAG, transporter.getClientAddress(), px.Message);
                throw;
            }
        }

        /// <summary>
        /// Assertion of validity of file for stamping
        /// </summary>
        /// <param name="filePath">Full path of image file for upload and print</param>
        /// <returns>Extension type of image file</returns>
        protected String assertFileValidity(String filePath)
        {
            // Check whether file name is null.
            if (filePath == null)
            {
                string msg = "File path is empty!";
                Logging.e(TAG, transporter.getClientAddress(), msg);
                throw new PrinterException(ErrorCode.ERR_FILE_INVALID, msg);
            }

            // Check whether file exists.
            FileInfo fileInfo = new FileInfo(filePath);
            if (!File.Exists(fileInfo.FullName))
            {
                string msg = "File does not exist!";
                Logging.e(TAG, transporter.getClientAddress(), msg);
                throw new PrinterException(ErrorCode.ERR_NOT_FOUND, msg);
            }

            // Check whether file size is less than 1MB.
            if (fileInfo.Length > FILE_LENGTH)
            {
                string msg = "File size is larger than 1 MByte!";
                Logging.e(TAG, transporter.getClientAddress(), msg);
                throw new PrinterException(ErrorCode.ERR_OVER_MAX_DATA_SIZE, msg);
            }

            // Check whether file name extension exists; a dot in a folder name does not count.
            int index;
            // The last dot must come after the last slash or backslash. For C:\img\logo.BMP the
            // dot is at 11 and the name starts at 7, so the path passes and bmp is returned. For
            // C:\my.dir\file the dot is at 5 but the name starts at 10, so it is rejected. A path
            // with no dot gives -1 and is rejected too.
            if ((index = filePath.LastIndexOf(".")) < filePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1)
            {
                string msg = "Can not recognize file type!";
                Logging.e(TAG, transporter.getClientAddress(), msg);
                throw new PrinterException(ErrorCode.ERR_FILE_INVALID, msg);
            }

            Logging.i(TAG, transporter.getClientAddress(), "File path: " + filePath);
            // Lower-casing with a fixed en-US culture keeps the returned extension independent of
            // the device's current culture.
            return filePath.Substring(index + 1).ToLower(new CultureInfo("en-US", false));
        }
    }
}
