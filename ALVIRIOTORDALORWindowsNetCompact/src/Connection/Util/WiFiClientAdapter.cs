using System;
using System.Net.Sockets;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Util
{
    /// <summary>
    /// Wraps the TCP client for one printer address on port 9100.
    /// </summary>
    public class WiFiClientAdapter
    {
        private const int PORT = 9100;
        private const int POLL_MICROSECONDS = 500 * 1000;

        public TcpClient client;
        private readonly String address;
        private NetworkStream stream;
        // Set once a read returned 0, which is how the printer's close of the link shows.
        private bool closedByPeer = false;

        public WiFiClientAdapter(String address)
        {
            this.address = address;
        }

        public void Connect()
        {
            client = new TcpClient();
            client.NoDelay = true;
            client.Connect(address, PORT);
            stream = client.GetStream();
        }

        public bool IsConnected()
        {
            return client != null && stream != null && client.Connected && !closedByPeer;
        }

        /// <summary>
        /// Waits at most POLL_MICROSECONDS for data, so the receiving thread is never stuck in a
        /// read; 0 without the link closed means nothing arrived.
        /// </summary>
        public int Read(byte[] buffer)
        {
            if (!client.Client.Poll(POLL_MICROSECONDS, SelectMode.SelectRead))
            {
                return 0;
            }
            int size = stream.Read(buffer, 0, buffer.Length);
            if (size == 0)
            {
                closedByPeer = true;
            }
            return size;
        }

        public void Send(byte[] data, int offset, int length)
        {
            stream.Write(data, offset, length);
        }

        public void Flush()
        {
            stream.Flush();
        }

        public void Disconnect()
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
            client.Close();
            client = null;
        }

        /// <summary>
        /// The send timeout is what is left of timeout since startTime, at least 1 ms.
        /// </summary>
        public void SetUserTimeout(long startTime, int timeout)
        {
            long left = timeout - (PrinterManager.CurrentTimeMillis() - startTime);
            client.SendTimeout = (int)Math.Max(1, left);
        }
    }
}
