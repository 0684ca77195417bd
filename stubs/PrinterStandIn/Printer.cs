// Printer stand-in: plays one mobile receipt printer on this machine, loopback only (127.0.0.1).
// It is not the printer's firmware; it reads the command stream the library sends and answers
// from its own state:
// - TCP 9100, the data link: status blocks (on connect, on "GS a n", and on each change while
//   auto status is on), the execution response ("DC2 q n"), the printer information requests, the
//   logo key codes that the register and delete commands name, the lines fed; the Bluetooth reset
//   sequence restarts it (drops the links). Every byte received is kept, and appended to an output
//   file when one is given.
// - TCP 26100: the Wi-Fi reset request, answered, then a restart (drops the data links).
// - UDP 26100: the discovery request, answered with its MAC address, model name and serial number.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrinterStandIn
{
    public class Printer : IDisposable
    {
        public const int DATA_PORT = 9100;
        public const int CONTROL_PORT = 26100;

        private const byte ESC = 0x1B, GS = 0x1D, DC2 = 0x12, DC3 = 0x13, FS = 0x1C, LF = 0x0A;
        private const byte ACK = 6, CAN = 24;
        // Key codes in one block of the key code list; more follow in another block.
        private const int KEYCODES_PER_BLOCK = 8;

        private static readonly byte[] WIFI_RESET_REQUEST =
            { 0x53, 0x49, 0x49, 0x00, 0x00, 0xC0, 0x40, 0x00, 0x00, 0x00, 0x00, 0x08, 0x00 };
        private static readonly byte[] BLUETOOTH_RESET =
            { 0x13, 0x28, 0x72, 0x65, 0x73, 0x65, 0x74, 0x13, 0x72, 0x65, 0x73, 0x65, 0x74, 0x29 };
        private static readonly byte[] DISCOVERY_REQUEST =
            { 0x53, 0x49, 0x49, 0x00, 0x00, 0xC0, 0x88, 0x00, 0x00, 0x00, 0x00, 0x80, 0x00 };

        public string ModelName = "MP-B30";
        public string MacAddress = "0011223344AA";
        public string SerialNumber = "A000000001";
        public string FirmwareVersion = "1.00";
        public string OutputFile;
        public int NvMemoryCapacity = 262144;
        public int LogoSize = 4096;

        private readonly object sync = new object();
        private readonly List<Link> links = new List<Link>();
        private readonly List<string> logos = new List<string>();
        private readonly MemoryStream received = new MemoryStream();
        private TcpListener dataListener;
        private TcpListener controlListener;
        private UdpClient discovery;
        private volatile bool running;

        private bool paperOut, coverOpen, batteryLow;
        private int linesFed;

        public void Start()
        {
            running = true;
            dataListener = new TcpListener(IPAddress.Loopback, DATA_PORT);
            dataListener.Start();
            controlListener = new TcpListener(IPAddress.Loopback, CONTROL_PORT);
            controlListener.Start();
            discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, CONTROL_PORT));
            Run(AcceptData);
            Run(AcceptControl);
            Run(AnswerDiscovery);
        }

        public void Dispose()
        {
            running = false;
            dataListener.Stop();
            controlListener.Stop();
            discovery.Close();
            DropLinks();
        }

        private static void Run(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        public List<string> Logos
        {
            get { lock (sync) { return new List<string>(logos); } }
        }

        public int LinkCount
        {
            get { lock (sync) { return links.Count; } }
        }

        /// <summary>
        /// Data links accepted since the start.
        /// </summary>
        public int Connections { get; private set; }

        /// <summary>
        /// Every byte received on the data links so far.
        /// </summary>
        public byte[] Received()
        {
            lock (received) { return received.ToArray(); }
        }

        public void SetPaperOut(bool value) { Change(() => paperOut = value); }
        public void SetCoverOpen(bool value) { Change(() => coverOpen = value); }
        public void SetBatteryLow(bool value) { Change(() => batteryLow = value); }

        /// <summary>
        /// Closes every data link, as a restart does.
        /// </summary>
        public void DropLinks()
        {
            List<Link> all;
            lock (sync)
            {
                all = new List<Link>(links);
                links.Clear();
            }
            foreach (Link link in all)
            {
                link.Client.Close();
            }
        }

        /// <summary>
        /// The 8-byte status block: first byte 0xC?, the rest 0xD?.
        /// </summary>
        public byte[] StatusBlock()
        {
            lock (sync)
            {
                byte[] block = { 0xC0, 0xD0, 0xD0, 0xD0, 0xD0, 0xD0, 0xD0, 0xD0 };
                if (paperOut) block[1] |= 0x01;
                if (coverOpen) block[1] |= 0x08;
                block[5] |= (byte)(batteryLow ? 0x08 | 1 : 3);
                return block;
            }
        }

        /// <summary>
        /// Applies a state change and, when the status block changed, sends it on every link
        /// whose auto status is on.
        /// </summary>
        private void Change(Action change)
        {
            byte[] before = StatusBlock();
            lock (sync) { change(); }
            byte[] block = StatusBlock();
            if (block.SequenceEqual(before))
            {
                return;
            }
            List<Link> all;
            lock (sync) { all = links.Where(l => l.AutoStatus != 0).ToList(); }
            foreach (Link link in all)
            {
                link.Send(block);
            }
        }

        private void AcceptData()
        {
            while (running)
            {
                TcpClient client;
                try { client = dataListener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Link link = new Link(this, client);
                lock (sync) { links.Add(link); Connections++; }
                // Auto status is on from the start, so the host hears the state at once.
                link.Send(StatusBlock());
                Run(link.Serve);
            }
        }

        private void AcceptControl()
        {
            while (running)
            {
                try
                {
                    using (TcpClient client = controlListener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        byte[] request = new byte[WIFI_RESET_REQUEST.Length];
                        int size = 0, n;
                        while (size < request.Length && (n = stream.Read(request, size, request.Length - size)) > 0)
                        {
                            size += n;
                        }
                        if (request.SequenceEqual(WIFI_RESET_REQUEST))
                        {
                            byte[] response = (byte[])request.Clone();
                            response[5] = 0xC1;
                            stream.Write(response, 0, response.Length);
                            Thread.Sleep(100);
                            DropLinks();
                        }
                    }
                }
                catch (Exception)
                {
                    if (!running) return;
                }
            }
        }

        private void AnswerDiscovery()
        {
            while (running)
            {
                try
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = discovery.Receive(ref from);
                    if (!request.SequenceEqual(DISCOVERY_REQUEST))
                    {
                        continue;
                    }
                    byte[] response = new byte[107];
                    Array.Copy(DISCOVERY_REQUEST, response, DISCOVERY_REQUEST.Length);
                    response[5] = 0xC1;
                    Encoding.ASCII.GetBytes(MacAddress, 0, Math.Min(12, MacAddress.Length), response, 29);
                    Encoding.ASCII.GetBytes(ModelName, 0, Math.Min(32, ModelName.Length), response, 57);
                    Encoding.ASCII.GetBytes(SerialNumber, 0, Math.Min(10, SerialNumber.Length), response, 97);
                    discovery.Send(response, response.Length, from);
                }
                catch (Exception)
                {
                    if (!running) return;
                }
            }
        }

        private void Record(byte[] data, int count)
        {
            lock (received) { received.Write(data, 0, count); }
            if (OutputFile != null)
            {
                using (FileStream file = new FileStream(OutputFile, FileMode.Append))
                {
                    file.Write(data, 0, count);
                }
            }
        }

        private static byte[] Reply(byte header, string text)
        {
            List<byte> reply = new List<byte> { header };
            reply.AddRange(Encoding.ASCII.GetBytes(text));
            reply.Add(0);
            return reply.ToArray();
        }

        /// <summary>
        /// One data link and the command stream read from it.
        /// </summary>
        private class Link
        {
            private readonly Printer printer;
            public readonly TcpClient Client;
            public byte AutoStatus = 1;
            private readonly List<byte> pending = new List<byte>();
            // Key code list blocks not yet sent; the host asks for each with ACK.
            private Queue<byte[]> keyCodeBlocks = new Queue<byte[]>();

            public Link(Printer printer, TcpClient client)
            {
                this.printer = printer;
                Client = client;
            }

            public void Send(byte[] data)
            {
                try
                {
                    lock (this) { Client.GetStream().Write(data, 0, data.Length); }
                }
                catch (Exception)
                {
                }
            }

            public void Serve()
            {
                byte[] buffer = new byte[4096];
                try
                {
                    NetworkStream stream = Client.GetStream();
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        printer.Record(buffer, count);
                        pending.AddRange(buffer.Take(count));
                        int used;
                        while (pending.Count > 0 && (used = Parse()) > 0)
                        {
                            pending.RemoveRange(0, used);
                        }
                    }
                }
                catch (Exception)
                {
                }
                lock (printer.sync) { printer.links.Remove(this); }
                Client.Close();
            }

            /// <summary>
            /// Handles the command at the start of pending; returns the bytes it took, or 0 when
            /// the command is not complete yet.
            /// </summary>
            private int Parse()
            {
                byte first = pending[0];
                if (keyCodeBlocks.Count > 0 && (first == ACK || first == CAN))
                {
                    if (first == ACK) Send(keyCodeBlocks.Dequeue()); else keyCodeBlocks.Clear();
                    return 1;
                }
                switch (first)
                {
                    // LF only counts a line here; an ESC/POS printer prints the buffered text and
                    // feeds one line.
                    case LF:
                        lock (printer.sync) { printer.linesFed++; }
                        return 1;
                    case ESC:
                        return ParseEsc();
                    case GS:
                        return ParseGs();
                    case DC2:
                        if (pending.Count < 3) return 0;
                        if (pending[1] == 'q') Send(new byte[] { pending[2] });
                        return 3;
                    case FS:
                        if (pending.Count < 2) return 0;
                        return pending[1] == '.' ? 2 : pending[1] == 'S' ? 4 : 3;
                    case DC3:
                        return ParseDc3();
                    default:
                        return 1;
                }
            }

            private int ParseEsc()
            {
                if (pending.Count < 2) return 0;
                byte command = pending[1];
                // ESC @ is taken as two bytes and changes nothing here, while an ESC/POS printer
                // clears its print buffer and resets its settings.
                int size = "@LS2\x0C".IndexOf((char)command) >= 0 ? 2 : command == '$' || command == '\\' ? 4 : command == 'W' ? 10 : 3;
                if (pending.Count < size) return 0;
                // ESC d n only adds n to linesFed; an ESC/POS printer prints its buffer and feeds
                // n lines.
                if (command == 'd')
                {
                    lock (printer.sync) { printer.linesFed += pending[2]; }
                }
                return size;
            }

            private int ParseDc3()
            {
                int known = Math.Min(pending.Count, BLUETOOTH_RESET.Length);
                if (!pending.Take(known).SequenceEqual(BLUETOOTH_RESET.Take(known)))
                {
                    return 1;
                }
                if (known < BLUETOOTH_RESET.Length)
                {
                    return 0;
                }
                Client.Close();
                return BLUETOOTH_RESET.Length;
            }

            private int ParseGs()
            {
                if (pending.Count < 3) return 0;
                byte command = pending[1];
                switch ((char)command)
                {
                    case 'a':
                        AutoStatus = pending[2];
                        Send(printer.StatusBlock());
                        return 3;
                    case 'I':
                        Send(Reply(0x5F, printer.Identify(pending[2])));
                        return 3;
                    case 'g':
                        if (pending.Count < 6) return 0;
                        if (pending[2] == '2') Send(Reply(0x5F, printer.Counter(pending[4] + pending[5] * 256)));
                        return 6;
                    case '(':
                        return WithLength(5, pending.Count < 5 ? -1 : pending[3] + pending[4] * 256, HandleParenthesis);
                    case '8':
                        if (pending.Count < 7) return 0;
                        return WithLength(7, pending[3] | pending[4] << 8 | pending[5] << 16 | pending[6] << 24, HandleGraphics);
                    case 'k':
                        if (pending[2] >= 65)
                        {
                            return WithLength(4, pending.Count < 4 ? -1 : pending[3], null);
                        }
                        return UpTo(3, 0);
                    case '{':
                        return pending[2] == '1' ? UpTo(5, 0) : pending[2] == '2' ? 4 : 3;
                    case 'L': case 'W': case '$': case '\\': case 'V': case 'P':
                        return pending.Count < 4 ? 0 : 4;
                    default:
                        return 3;
                }
            }

            /// <summary>
            /// A command of head bytes and length more; -1 for a length not yet known.
            /// </summary>
            private int WithLength(int head, int length, Action<byte[]> handle)
            {
                if (length < 0 || pending.Count < head + length) return 0;
                if (handle != null)
                {
                    handle(pending.GetRange(head, length).ToArray());
                }
                return head + length;
            }

            /// <summary>
            /// A command that ends with the byte end, at or after index from.
            /// </summary>
            private int UpTo(int from, byte end)
            {
                int index = pending.Count > from ? pending.IndexOf(end, from) : -1;
                return index < 0 ? 0 : index + 1;
            }

            /// <summary>
            /// GS ( L: 48 fn asks for memory figures, 48 64 'K' 'C' for the key code list;
            /// '0' 'B' kc1 kc2 deletes a logo.
            /// </summary>
            private void HandleParenthesis(byte[] data)
            {
                if (pending[2] != 'L' || data.Length < 2 || data[0] != '0')
                {
                    return;
                }
                if (data[1] == 'B' && data.Length >= 4)
                {
                    lock (printer.sync) { printer.logos.Remove(Encoding.ASCII.GetString(data, 2, 2)); }
                }
                else if (data[1] == 64)
                {
                    SendKeyCodeList();
                }
                else if (data.Length == 2)
                {
                    Send(Reply(0x37, printer.Memory(data[1])));
                }
            }

            /// <summary>
            /// GS 8 L: '0' 'C' '0' kc1 kc2 ... registers a logo.
            /// </summary>
            private void HandleGraphics(byte[] data)
            {
                if (pending[2] == 'L' && data.Length >= 5 && data[0] == '0' && data[1] == 'C')
                {
                    string keyCode = Encoding.ASCII.GetString(data, 3, 2);
                    lock (printer.sync)
                    {
                        if (!printer.logos.Contains(keyCode)) printer.logos.Add(keyCode);
                    }
                }
            }

            private void SendKeyCodeList()
            {
                List<string> codes = printer.Logos;
                Queue<byte[]> blocks = new Queue<byte[]>();
                for (int start = 0; start == 0 || start < codes.Count; start += KEYCODES_PER_BLOCK)
                {
                    bool more = start + KEYCODES_PER_BLOCK < codes.Count;
                    blocks.Enqueue(Reply(0x37, (more ? "A" : "@") + string.Concat(codes.Skip(start).Take(KEYCODES_PER_BLOCK))));
                }
                Send(blocks.Dequeue());
                keyCodeBlocks = blocks;
            }
        }

        private string Identify(byte n)
        {
            switch (n)
            {
                case 65: return ModelName.Replace("-", "");
                case 66: return "2";
                case 67: return FirmwareVersion;
                case 68: return FirmwareVersion;
                case 69: return "ALVIRIO";
                case 70: return ModelName;
                case 71: return FirmwareVersion;
                case 117: return "0";
                default: return "00000000";
            }
        }

        private string Counter(int n)
        {
            lock (sync)
            {
                // 20 and 23: lines fed; 21 and 24: head activations; 22 and 25: drive time.
                int fed = linesFed;
                return ((n - 20) % 3 == 0 ? fed : (n - 20) % 3 == 1 ? fed * 24 : fed / 10).ToString();
            }
        }

        private string Memory(byte fn)
        {
            lock (sync)
            {
                int used = logos.Count * LogoSize;
                return (fn == 0 ? NvMemoryCapacity : fn == 5 ? 0 : NvMemoryCapacity - used).ToString();
            }
        }
    }
}
