/*
 * Sends one byte request over a new TCP connection and returns the first chunk of the reply. It
 * writes data, polls every 100 ms until bytes arrive or timeout milliseconds pass, reads once, and
 * closes the stream and client in the finally block.
 */
namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// One request sender helper class
/// </summary>
public class OneRequestSender
{
    private static readonly string TAG = typeof(OneRequestSender).Name;
    private const int CONNECT_TIMEOUT = 3000;

    /// <summary>
    /// Sends the request.
    /// </summary>
    /// <param name="addr">The addr.</param>
    /// <param name="port">The port.</param>
    /// <param name="data">The data.</param>
    /// <param name="readSize">Size of the read.</param>
    /// <param name="timeout">The timeout.</param>
    /// <returns>byte array if success, null otherwise</returns>
    public static byte[] sendOneRequest(string addr, int port, byte[] data, int readSize, int timeout)
    {
        TcpClient client = null;
        NetworkStream stream = null;

        // Reads at most readSize bytes, or 256 when readSize is 0 or less.
        int size = readSize > 0 ? readSize : 256;
        byte[] buffer = new byte[size];
        int n;

        byte[] response = new byte[0];
        try
        {
            Logging.d(TAG, addr, "Open one request connection.");

            client = new TcpClient();
            client.Connect(new IPEndPoint(IPAddress.Parse(addr), port));

            stream = client.GetStream();
            if (stream.CanWrite)
            {
                stream.Write(data, 0, data.Length);
            }
            else
            {
                // A stream that can't be written gives null; the finally block still closes the
                // connection.
                return null;
            }

            long start = PrinterManager.CurrentTimeMillis();
            while (true)
            {
                if (stream.DataAvailable)
                {
                    // A single Read takes whatever has already arrived, so a reply that comes in
                    // several parts returns only the first part.
                    n = stream.Read(buffer, 0, buffer.Length);
                    break;
                }

                if ((PrinterManager.CurrentTimeMillis() - start) > timeout)
                {
                    // On timeout n is 0 and the empty array is returned.
                    n = 0;
                    break;
                }

                System.Threading.Thread.Sleep(100);
            }

            if (n > 0)
            {
                response = Arrays.copyOfRange(buffer, 0, n);

                StringBuilder sb = new StringBuilder();
                foreach (byte by in response)
                {
                    // Each byte is logged as two lowercase hex digits and a space, so 27 becomes
                    // "1b ".
                    sb.Append(string.Format("{0:x2} ", by));
                }

                Logging.d(TAG, addr, "Response: " + sb.ToString());
            }
        }
        catch (ArgumentNullException ane)
        {
            // An ArgumentNullException or SocketException is logged and the empty array returned;
            // other exceptions propagate after the finally block runs.
            Logging.d(TAG, addr, string.Format("ArgumentNullException: {0}", ane));
        }
        catch (SocketException se)
        {
            Logging.d(TAG, addr, string.Format("SocketException: {0}", se));
        }
        finally
        {
            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
                stream = null;
            }

            if (client != null)
            {
                Logging.d(TAG, addr, "Close one request connection.");
                client.Close();
            }
        }

        return response;
    }
}
