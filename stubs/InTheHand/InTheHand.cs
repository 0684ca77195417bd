// Stand-in for the 32feet.NET Bluetooth stack (InTheHand.Net), which is not served here.
// It plays a Bluetooth radio and the devices near it: the devices come from the file named by the
// environment variable INTHEHAND_DEVICES, one line each:
//     address,name,class,host:port
// (address: 12 hex digits, colons allowed; class: printer or other; host:port: the loopback TCP
// endpoint that plays that device's serial port). Connect opens a TCP connection there.
// Only the members that the printer library calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        private readonly long value;

        private BluetoothAddress(long value)
        {
            this.value = value;
        }

        public static BluetoothAddress Parse(string text)
        {
            string digits = text.Replace(":", "").Replace("-", "");
            if (digits.Length != 12)
            {
                throw new FormatException("Not a Bluetooth address: " + text);
            }
            return new BluetoothAddress(long.Parse(digits, NumberStyles.HexNumber));
        }

        public override bool Equals(object obj)
        {
            BluetoothAddress other = obj as BluetoothAddress;
            return other != null && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString("X12");
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public enum HardwareStatus { Unknown, Initializing, Running, Shutdown, Error }

    public enum RadioMode { PowerOff, Connectable, Discoverable }

    public enum DeviceClass { Miscellaneous = 0, ImagingPrinter = 0x680 }

    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public sealed class ClassOfDevice
    {
        public ClassOfDevice(DeviceClass device)
        {
            Device = device;
        }

        public DeviceClass Device { get; private set; }
    }

    public sealed class BluetoothRadio
    {
        private static readonly BluetoothRadio primary = new BluetoothRadio();

        /// <summary>
        /// Always returns the same radio object, even when no devices file is set; 32feet returns
        /// null when the machine has no Bluetooth radio.
        /// </summary>
        public static BluetoothRadio PrimaryRadio
        {
            get { return primary; }
        }

        public RadioMode Mode { get; set; } = RadioMode.Connectable;

        public HardwareStatus HardwareStatus
        {
            get { return Mode == RadioMode.PowerOff ? HardwareStatus.Shutdown : HardwareStatus.Running; }
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public sealed class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(BluetoothAddress address, string name, DeviceClass device, string endpoint)
        {
            DeviceAddress = address;
            DeviceName = name;
            ClassOfDevice = new ClassOfDevice(device);
            Endpoint = endpoint;
        }

        public BluetoothAddress DeviceAddress { get; private set; }
        public string DeviceName { get; private set; }
        public ClassOfDevice ClassOfDevice { get; private set; }
        internal string Endpoint { get; private set; }

        /// <summary>Reads the devices file; no file means no device in range.</summary>
        internal static List<BluetoothDeviceInfo> ReadDevices()
        {
            List<BluetoothDeviceInfo> devices = new List<BluetoothDeviceInfo>();
            string path = Environment.GetEnvironmentVariable("INTHEHAND_DEVICES");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return devices;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split(',');
                if (fields.Length < 4 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                DeviceClass device = fields[2].Trim() == "printer" ? DeviceClass.ImagingPrinter : DeviceClass.Miscellaneous;
                devices.Add(new BluetoothDeviceInfo(BluetoothAddress.Parse(fields[0].Trim()), fields[1].Trim(), device, fields[3].Trim()));
            }
            return devices;
        }
    }

    public sealed class BluetoothClient : IDisposable
    {
        private TcpClient tcp;

        public bool Connected
        {
            get { return tcp != null && tcp.Connected; }
        }

        /// <summary>
        /// The service argument is ignored and the TCP endpoint from the devices file is used;
        /// 32feet connects to the device's RFCOMM channel for that service.
        /// </summary>
        public void Connect(BluetoothAddress address, Guid service)
        {
            BluetoothDeviceInfo target = BluetoothDeviceInfo.ReadDevices().Find(d => d.DeviceAddress.Equals(address));
            if (target == null)
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }
            string[] hostPort = target.Endpoint.Split(':');
            TcpClient client = new TcpClient();
            client.Connect(hostPort[0], int.Parse(hostPort[1]));
            tcp = client;
        }

        public NetworkStream GetStream()
        {
            if (tcp == null)
            {
                throw new InvalidOperationException("Not connected.");
            }
            return tcp.GetStream();
        }

        /// <summary>
        /// The authenticated, remembered, unknown and discoverableOnly flags are ignored: every
        /// call lists each device in the file, cut to maxDevices. 32feet filters the result by
        /// those flags.
        /// </summary>
        public IAsyncResult BeginDiscoverDevices(int maxDevices, bool authenticated, bool remembered,
            bool unknown, bool discoverableOnly, AsyncCallback callback, object state)
        {
            // The inquiry runs on its own thread, so it outlives a client disposed right after the
            // call, as a radio's inquiry does.
            DiscoveryResult result = new DiscoveryResult(state);
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(500);
                List<BluetoothDeviceInfo> devices = BluetoothDeviceInfo.ReadDevices();
                if (devices.Count > maxDevices)
                {
                    devices.RemoveRange(maxDevices, devices.Count - maxDevices);
                }
                result.Complete(devices.ToArray());
                if (callback != null)
                {
                    callback(result);
                }
            });
            return result;
        }

        public BluetoothDeviceInfo[] EndDiscoverDevices(IAsyncResult asyncResult)
        {
            DiscoveryResult result = (DiscoveryResult)asyncResult;
            result.AsyncWaitHandle.WaitOne();
            return result.Devices;
        }

        public void Close()
        {
            if (tcp != null)
            {
                tcp.Close();
                tcp = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private sealed class DiscoveryResult : IAsyncResult
        {
            private readonly ManualResetEvent done = new ManualResetEvent(false);

            public DiscoveryResult(object state)
            {
                AsyncState = state;
            }

            public BluetoothDeviceInfo[] Devices { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return Devices != null; } }

            public void Complete(BluetoothDeviceInfo[] devices)
            {
                Devices = devices;
                done.Set();
            }
        }
    }
}
