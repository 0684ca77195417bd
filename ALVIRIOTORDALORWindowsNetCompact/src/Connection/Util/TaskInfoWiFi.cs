/*
 * Runs one Wi-Fi send or reset request as the body of a worker thread that WiFiController starts
 * and joins. The controller fills the public fields (data, stopIfResetting, currentTime or
 * responseTimeout) before starting ThreadProc or ThreadProcReset. Neither entry point lets an
 * exception escape; each stores the failure in ex, which the controller rethrows after Join. call
 * streams the payload through the controller's Adapter in TCP-sized chunks while watching the
 * controller's resetFlag and writeTimeout. callReset sends one request to a fixed port and
 * compares the reply with the controller's expected response bytes.
 */
using System;

using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;
using System.Net.Sockets;
using System.IO;
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    public class TaskInfoWiFi
    {
        private static readonly String SubTAG = typeof(TaskInfoWiFi).Name;
        /// <summary>
        /// Set only by the three-argument constructor; the two-argument constructor leaves data
        /// null, so an instance built that way is meant for ThreadProcReset.
        /// </summary>
        public byte[] data;
        public bool stopIfResetting;
        /// <summary>
        /// Set only by the reset constructor and passed to OneRequestSender as the time to wait for
        /// the reply.
        /// </summary>
        public int responseTimeout;

        private WiFiController controller;
        public TaskInfoWiFi(WiFiController controller, int resTimeout)
        {
            this.controller = controller;
            responseTimeout = resTimeout;

        }

        public TaskInfoWiFi(WiFiController controller, byte[] data, bool stopIfResetting)
        {
            this.controller = controller;
            this.data = data;
            this.stopIfResetting = stopIfResetting;
        }
        /// <summary>
        /// Start time in milliseconds, set by the caller before the thread starts; call passes it
        /// to SetUserTimeout and measures writeTimeout from it.
        /// </summary>
        public long currentTime;

        /// <summary>
        /// Result channel to the joining thread: null after a clean run, otherwise the exception
        /// the controller will rethrow.
        /// </summary>
        public Exception ex;

        public void ThreadProc()
        {
            try
            {
                // Cleared first so a reused instance does not report an earlier error.
                ex = null;
                BaseController.WriteResult result = call();

                // call clears isWriting itself only on cancel, so it is cleared here for every
                // result that returns normally.
                controller.isWriting = false;

                // Each non-success result becomes a PrinterException with its own ErrorCode;
                // SUCCESS leaves ex null.
                if (result == BaseController.WriteResult.CANCELED)
                {
                    ex = new PrinterException(ErrorCode.ERR_CANCELED, "Function is canceled.");

                }
                else if (result == BaseController.WriteResult.FAIL)
                {
                    ex = new PrinterException(ErrorCode.ERR_WRITE_FAULT, "Failed to send data!");

                }
                else if (result == BaseController.WriteResult.TIMEOUT)
                {
                    controller.isWriting = false;
                    ex = new PrinterException(ErrorCode.ERR_TIMEOUT, "Failed to send data.(Timeout!)");

                }

            }
            catch (Exception e)
            {
                // IOException and TimeoutException are logged and clear isWriting before being
                // stored; any other exception is stored without either.
                if (e is System.IO.IOException)
                {
                    controller.isWriting = false;
                    String error = "Failed to send data! " + e.Message;
                    Logging.e(SubTAG, controller.getAddress(), error);
                }
                if (e is TimeoutException)
                {
                    controller.isWriting = false;
                    String error = "Write timeout!" + e.Message;
                    Logging.e(SubTAG, controller.getAddress(), error);
                }
                ex = e;
            }
        }

        public void ThreadProcReset()
        {
            try
            {
                ex = null;
                WiFiController.ResetResult result = callReset();

                // WRITE_FAULT becomes an IOException and TIIMEOUT a TimeoutException, which the
                // controller's reset rethrows.
                if (result == WiFiController.ResetResult.WRITE_FAULT)
                {
                    ex = new System.IO.IOException("Failed to send request!");

                }
                else if (result == WiFiController.ResetResult.TIIMEOUT)
                {
                    ex = new TimeoutException("Failed to receive response of reset.");

                }

            }
            catch (Exception e)
            {
                ex = e;
                Logging.e(SubTAG, controller.getAddress(), "Failed to send reset command: " + e);
            }
        }

        public BaseController.WriteResult call()
        {
            try
            {
                // Chunk size is fixed at 1460 bytes whatever the controller's writeBufferSize is.
                // Example: a 3000-byte payload goes out as 1460, 1460, then the last 80 bytes.
                int writeBufferLength = BaseController.SEND_TCP_BUFFER_SIZE;

                // Hands the start time and writeTimeout to the adapter before any data goes out.
                controller.Adapter.SetUserTimeout(currentTime, controller.writeTimeout);

                int start = 0;
                while (start < data.Length)
                {
                    // Reset is checked before each chunk, so cancelling takes effect only between
                    // chunks, and start is the count of bytes already sent.
                    if (stopIfResetting && controller.resetFlag)
                    {
                        Logging.w(SubTAG, controller.getAddress(), "Reset flag is true, stop sending.(send data size=" + start + ")");
                        controller.isWriting = false;
                        return BaseController.WriteResult.CANCELED;
                    }

                    // Strict less-than: when the remainder is exactly one chunk, the else branch
                    // sends it and sets start to data.Length, which ends the loop.
                    if (start + writeBufferLength < data.Length)
                    {
                        controller.Adapter.Send(data, start, writeBufferLength);

                        controller.Adapter.Flush();
                        start += writeBufferLength;
                    }
                    else
                    {
                        controller.Adapter.Send(data, start, data.Length - start);

                        controller.Adapter.Flush();
                        start = data.Length;
                    }

                    // Checked only after a chunk completes and while data remains, so a single
                    // blocking Send can run past writeTimeout; the adapter's own user timeout is set
                    // first for that case.
                    if (start < data.Length && PrinterManager.CurrentTimeMillis() - currentTime > controller.writeTimeout)
                    {
                        string str = "Write timeout(" + controller.writeTimeout + ")! ";
                        Logging.e("", "", str);
                        return BaseController.WriteResult.TIMEOUT;
                    }

                    // This 10 ms pause counts toward the elapsed time checked against writeTimeout
                    // after the next chunk.
                    System.Threading.Thread.Sleep(10);
                }

                return BaseController.WriteResult.SUCCESS;
            }
            catch (System.IO.IOException e)
            {
                // Only IOException maps to FAIL; other exceptions propagate to ThreadProc, which
                // stores them in ex.
                Logging.e(SubTAG, controller.getAddress(), "Send failed: " + e);
                return BaseController.WriteResult.FAIL;
            }
        }

        /*
         *  Sends the reset command to port 26100 and checks the response.
         * */
        public WiFiController.ResetResult callReset()
        {
            // The reset request goes to this separate port on the same host through
            // OneRequestSender, not through Adapter.
            int resetPort = 26100;

            Logging.i(SubTAG, controller.getAddress(), "Send reset command to " + controller.getAddress() + ":" + resetPort);

            byte[] ret;
            try
            {
                ret = OneRequestSender.sendOneRequest(controller.getAddress(), resetPort, controller.RESET_CMD,
                        controller.RESET_RESP.Length, responseTimeout);
            }
            catch (System.Exception)
            {
                // Any exception from the request is reported as a write fault.
                return WiFiController.ResetResult.WRITE_FAULT;
            }
            // A reply shorter than the expected response is treated as a timeout.
            if (ret.Length < controller.RESET_RESP.Length)
            {
                return WiFiController.ResetResult.TIIMEOUT;
            }

            // Compares byte by byte over the expected length; bytes beyond RESET_RESP.Length are
            // not checked, and any mismatch is a write fault.
            for (var i = 0; i < controller.RESET_RESP.Length; i++)
            {
                if (ret[i] != controller.RESET_RESP[i])
                {
                    return WiFiController.ResetResult.WRITE_FAULT;
                }
            }

            return WiFiController.ResetResult.SUCCESS;
        }

    }
}
