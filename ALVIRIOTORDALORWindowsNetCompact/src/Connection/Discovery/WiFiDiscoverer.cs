/*
 * Finds printers on the local network over UDP. StartDiscovery starts one SendAndReceiveTask
 * thread per target address and one ReceiveStopMonitor thread. Each task sends a fixed request
 * packet, polls for replies, parses each recognised reply into a DiscoveredPrinter and passes it
 * to onDiscovery, which adds it to the shared list. The monitor waits for the overall timeout or a
 * cancel request, tells every task to stop, and then calls onFinish. onFinish notifies the
 * DiscoveryHandler and clears the running flag. The list and _isDiscovering are written from these
 * worker threads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Utility;

namespace ALVIRIO.TORDALOR.Windows.NetCompactFramework.PrintClassLibrary.MobilePrinter.Connection.Discovery
{
	public class WiFiDiscoverer : Discoverer
	{
		/// <summary>
		/// Byte offsets into a discovery reply. Each MIN is the first index read and each MAX is
		/// one past the last, so the model name spans 32 bytes, the MAC 12 and the serial number
		/// 10.
		/// </summary>
		private const int MODEL_NAME_MIN = 57;
		private const int MODEL_NAME_MAX = 89;
		private const int MAC_ADDRESS_MIN = 29;
		private const int MAC_ADDRESS_MAX = 41;
		private const int SERIAL_NUMBER_MIN = 97;
		private const int SERIAL_NUMBER_MAX = 107;

		private static readonly String TAG = typeof(WiFiDiscoverer).Name;
		private DiscoveryHandler _discoveryHandler;

		// 試行回数
		private int _retry;
		// タイムアウト（単位：ミリ秒）
		private int _timeout_msec;
		
		private bool _isDiscovering;
		private List<DiscoveredPrinter> _discoveredPrinterList;

		/// <summary>
		/// Holds the monitor and thread of the run in progress. StartDiscovery sets them and
		/// onFinish resets them to null, so CancelDiscovery does nothing between runs.
		/// </summary>
		private System.Threading.Thread workerThread;
		private ReceiveStopMonitor monitor;

		// プリンタへ送信するパケット
		byte[] DISCOVERY_REQUEST = new byte[10+3] 
		{ 
			0x53,0x49,0x49,0x00,0x00,0xC0,0x88,0x00,0x00,0x00,
			0x00, 0x80, 0x00
		};

		// プリンタからの返却用パケット
		byte[] DISCOVERY_RESPONSE = new byte[10+3] 
		{ 
			0x53,0x49,0x49,0x00,0x00,0xC1,0x88,0x00,0x00,0x00,
			0x00, 0x80, 0x00
		};

		private string NO_ADDRESS = "";

		/// <summary>
		/// Environment variable naming the address the discovery request goes to.
		/// </summary>
		public const String DISCOVERY_ADDRESS_SETTING = "ALVIRIO_DISCOVERY_ADDRESS";


		private class PrinterDiscoveryEventArgs : EventArgs
		{
			private readonly DiscoveredPrinter _discoveredPrinter;

			public PrinterDiscoveryEventArgs(DiscoveredPrinter discoveredPrinter)
			{
				_discoveredPrinter = discoveredPrinter;
			}

			public DiscoveredPrinter DiscoveredPrinter
			{
				get{ return _discoveredPrinter; }
			}
		}
		private delegate void PrinterDiscoveryEventHandler(PrinterDiscoveryEventArgs e);

		/// <summary>
		/// Finished is true when the monitor stopped on its timeout, and false when it stopped on a
		/// cancel request or an exception.
		/// </summary>
		private class FinishEventArgs : EventArgs
		{
			private bool _finished;

			public FinishEventArgs(bool finished)
			{
				_finished = finished;
			}

			public bool Finished
			{
				get{ return _finished; }
			}
		}
		private delegate void FinishEventHandler(FinishEventArgs e);

		/// <summary>
		/// Sends the discovery request to one address and collects the replies. One instance runs
		/// on its own thread per target address and ends when requestStop sets the volatile flag or
		/// its rounds run out.
		/// </summary>
		private class SendAndReceiveTask
		{
			private volatile bool _shouldStop;

			private PrinterDiscoveryEventHandler _printerDiscoveryEventHandler;

			private IPAddress _broadcastIPAddress;

			private int _timeout_msec;
			private int _retry;

			byte[] DISCOVERY_REQUEST = new byte[10 + 3] 
			{ 
				0x53,0x49,0x49,0x00,0x00,0xC0,0x88,0x00,0x00,0x00,
				0x00, 0x80, 0x00
			};

			byte[] DISCOVERY_RESPONSE = new byte[10 + 3] 
			{ 
				0x53,0x49,0x49,0x00,0x00,0xC1,0x88,0x00,0x00,0x00,
				0x00, 0x80, 0x00
			};


			public SendAndReceiveTask(PrinterDiscoveryEventHandler printerDiscoveryEventHandler, IPAddress broadcastIPAddress, int timeout_msec, int retry)
			{
				_printerDiscoveryEventHandler = null;
				_printerDiscoveryEventHandler += printerDiscoveryEventHandler;
				_broadcastIPAddress = broadcastIPAddress;

				_timeout_msec = timeout_msec;
				_retry = retry;
			}

			~SendAndReceiveTask()
			{
				Logging.d(WiFiDiscoverer.TAG, "", "SendAndReceiveTask dispose");
			}

			public void requestStop()
			{
				_shouldStop = true;
			}


			public void DoWork()
			{
				Socket socket = null;
				try
				{
					try
					{
						// Replies come back on this same socket. The destination port is fixed,
						// and EnableBroadcast is required before sending to a broadcast address.
						IPEndPoint remoteEP = new IPEndPoint(_broadcastIPAddress, 26100);
						socket = new Socket(remoteEP.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
						socket.EnableBroadcast = true;
						// Each round sends the request once, then listens for _timeout_msec from
						// that round's start. With retry 0 nothing is sent.
						for (int i = 0; i < _retry; i++)
						{
							long timebase = PrinterManager.CurrentTimeMillis();

							if (_shouldStop)
							{
								break;
							}

							int sent = socket.SendTo(DISCOVERY_REQUEST, 0, DISCOVERY_REQUEST.Length, SocketFlags.None, remoteEP);
							Logging.i(WiFiDiscoverer.TAG, "", "Send broadcast retry " + i);
							// A short send ends all remaining rounds, not just this one.
							if (sent != DISCOVERY_REQUEST.Length)
							{
								Logging.e(WiFiDiscoverer.TAG, "", "Fail to send broadcast");
								break;
							}
							// Polls Available instead of blocking in ReceiveFrom, so a stop
							// request or the round's deadline is noticed without waiting for a
							// packet.
							while (true)
							{
								if (socket.Available > 0)
								{
									EndPoint receiveEP = new IPEndPoint(IPAddress.Any, 0);
									byte[] response = new byte[socket.Available];

									try
									{
										socket.ReceiveFrom(response, ref receiveEP);
									}
									catch (Exception)
									{
										Logging.e(WiFiDiscoverer.TAG, "", "Fail to receive");
										continue;
									}

									if (isAlvirioPrinter(response))
									{
										// Any exception while parsing drops only that reply, and
										// listening goes on. This includes the exception
										// getDiscoveredPrinter throws for a short or nameless
										// reply.
										try
										{
											string addressString = ((IPEndPoint)receiveEP).Address.ToString();
											DiscoveredPrinter discoveredPrinter = getDiscoveredPrinter(IPAddress.Parse(addressString), response);
											Logging.i(WiFiDiscoverer.TAG, "", "ALVIRIO printer found, IP Address:" + addressString);
											if (_printerDiscoveryEventHandler != null)
											{
												_printerDiscoveryEventHandler(new PrinterDiscoveryEventArgs(discoveredPrinter));
											}
										}
										catch (Exception)
										{
										}
									}
								}
								// For example, with a 3000 ms timeout and a timebase of T, the
								// round ends once the clock passes T+3000.
								if (_shouldStop || timebase + _timeout_msec < PrinterManager.CurrentTimeMillis())
								{
									break;
								}
							}
						}
					}
					catch (Exception)
					{
					}
				}
				finally
				{
					if (null != socket)
					{
						try
						{
							socket.Close();
							Logging.d(WiFiDiscoverer.TAG, "", "socket close");
						}
						catch (Exception)
						{
						}
					}
					// Clearing the handler keeps this task from adding to the list after it has
					// ended.
					_printerDiscoveryEventHandler = null;
				}
			}


			/// <summary>
			/// Accepts a reply of at least 13 bytes whose first 12 bytes equal DISCOVERY_RESPONSE;
			/// the 13th byte is not compared. The loop checks every byte even after a mismatch.
			/// </summary>
			private bool isAlvirioPrinter(byte[] data)
			{
				if (data.Length < DISCOVERY_RESPONSE.Length)
				{
					return false;
				}
				bool match = true;
				// last 1byte is error code
				for (int index = 0; index < DISCOVERY_RESPONSE.Length - 1; index++)
				{
					if (DISCOVERY_RESPONSE[index] != data[index])
					{
						match = false;
					}
				}
				return match;
			}

			private DiscoveredPrinter getDiscoveredPrinter(IPAddress address, byte[] data)
			{
				bool incomplete = false;

				String modelName = "";
				String macAddress = "";
				String serialNumber = "";
				String ipAddress = address.ToString();

				// MODEL_NAME_MAX - 1 < Length means index 88, the last model byte, is present.
				// Zero bytes are skipped, so padding inside the 32 bytes is dropped.
				if (WiFiDiscoverer.MODEL_NAME_MAX - 1 < data.Length)
				{
					for (int i = WiFiDiscoverer.MODEL_NAME_MIN; i < WiFiDiscoverer.MODEL_NAME_MAX; i++)
					{
						if (data[i] != 0)
						{
							modelName += (char)data[i];
						}
					}
					if (modelName.Length == 0) incomplete = true;
				}
				else
				{
					incomplete = true;
				}

				if (WiFiDiscoverer.MAC_ADDRESS_MAX - 1 < data.Length)
				{
					for (int i = WiFiDiscoverer.MAC_ADDRESS_MIN; i < WiFiDiscoverer.MAC_ADDRESS_MAX; i++)
					{
						// Bytes 29 to 40 become six two-character groups joined by colons. A colon
						// follows each even index except 40: 29,30 ':' 31,32 ':' up to 39,40.
						if (i % 2 == 1 || i == WiFiDiscoverer.MAC_ADDRESS_MAX-1)
						{
							macAddress += (char)data[i];
						}
						else
						{
							macAddress += (char)data[i];
							macAddress += ':';
						}
					}
				}
				else
				{
					incomplete = true;
				}

				// This is the highest offset, so any reply shorter than 107 bytes ends up
				// incomplete and throws.
				if (WiFiDiscoverer.SERIAL_NUMBER_MAX - 1 < data.Length)
				{
					for (int i = WiFiDiscoverer.SERIAL_NUMBER_MIN; i < WiFiDiscoverer.SERIAL_NUMBER_MAX; i++)
					{
						serialNumber += (char)data[i];
					}
				}
				else
				{
					incomplete = true;
				}


				if(incomplete)
				{
					Logging.e(WiFiDiscoverer.TAG, "", "can't get DiscoveredPrinter information");
					throw new Exception();
				}

				DiscoveredPrinter discoveredPrinter = new DiscoveredPrinter(modelName, PrinterInterface.PRN_IF_TCP, ipAddress, macAddress, serialNumber);

				return discoveredPrinter;
			}
		}

		/// <summary>
		/// Bounds the whole run. It waits until its timeout passes or requestStop is called, then
		/// stops every task and reports through the finish handler.
		/// </summary>
		private class ReceiveStopMonitor
		{
			private volatile bool _shouldStop;

			private int _timeout_msec;
			private FinishEventHandler _finishEventHandlerMethod;
			private List<SendAndReceiveTask> _taskList;

			public ReceiveStopMonitor(int timeout, FinishEventHandler finishEvent, List<SendAndReceiveTask> taskList)
			{
				_timeout_msec = timeout;
				_finishEventHandlerMethod = null;
				_finishEventHandlerMethod += finishEvent;
				_taskList = taskList;
			}

			~ReceiveStopMonitor()
			{
				Logging.d(WiFiDiscoverer.TAG, "", "ReceiveStopMonitor dispose");
			}

			public void requestStop()
			{
				_shouldStop = true;
			}


			public void DoWork()
			{
				long timebase = PrinterManager.CurrentTimeMillis();
				// Checks 100 times over the timeout. For example, 6000 ms gives a 60 ms sleep, and
				// a timeout under 100 ms gives Sleep(0).
				int interval = _timeout_msec / 100;

				bool timedOut = false;
				try
				{
					while (true)
					{
						if (_shouldStop)
						{
							Logging.d(WiFiDiscoverer.TAG, "", "cancel request");
							break;
						}
						// タイムアウト判定
						if (timebase + _timeout_msec < PrinterManager.CurrentTimeMillis())
						{
							// 探索終了
							timedOut = true;
							break;
						}
						// 一定間隔待機
						System.Threading.Thread.Sleep(interval);
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					// Runs on timeout, cancel or exception alike, so every task is asked to stop
					// and the finish handler, if set, is called.
					foreach (SendAndReceiveTask task in _taskList)
					{
						task.requestStop();
					}
					_taskList.Clear();

					if (_finishEventHandlerMethod != null)
					{
						// タイムアウトしたことを通達する
						_finishEventHandlerMethod(new FinishEventArgs(timedOut));
					}
					_finishEventHandlerMethod = null;
				}
			}
		}

		/// <summary>
		/// timeout_sec applies to each round and is converted to milliseconds. A null handler
		/// leaves no one to notify, but discovery still runs.
		/// </summary>
		public WiFiDiscoverer(PrinterModel model, DiscoveryHandler handler, int retry, int timeout_sec)
		{
			if (null != handler)
			{
				_discoveryHandler = handler;
			}
			_retry = retry;
			_timeout_msec = timeout_sec * 1000;
			_discoveredPrinterList = new List<DiscoveredPrinter>();
		}

		~WiFiDiscoverer()
		{
			Logging.d(WiFiDiscoverer.TAG, "", "WiFiDiscoverer dispose");
		}

		/// <summary>
		/// Returns at once. Results arrive on worker threads, and completion shows through the
		/// DiscoveryHandler or through IsDiscovering turning false.
		/// </summary>
		public void StartDiscovery()
		{
			Logging.i(WiFiDiscoverer.TAG, NO_ADDRESS, "Start wireless discovery by UDP discovery packet.");

			_isDiscovering = true;
			// Each run reports only the printers that answer it.
			_discoveredPrinterList.Clear();

			PrinterDiscoveryEventHandler printerDiscoveryMethod = new PrinterDiscoveryEventHandler(onDiscovery);
			List<IPAddress> broadcastAddressList = getBroadcastAddressList();
			List<SendAndReceiveTask> taskList = new List<SendAndReceiveTask>();

			foreach (IPAddress item in broadcastAddressList)
			{
				SendAndReceiveTask task = new SendAndReceiveTask(printerDiscoveryMethod, item, _timeout_msec, _retry);
				taskList.Add(task);
				System.Threading.Thread searchThread = new System.Threading.Thread(task.DoWork);
				searchThread.Start();
			}

			FinishEventHandler finishMethod = new FinishEventHandler(onFinish);

			// The monitor's limit is the per-round timeout times the number of rounds. For
			// example, 3 s and 2 rounds give 6000 ms, the longest a task's rounds can take.
			monitor = new ReceiveStopMonitor(_timeout_msec * _retry, finishMethod, taskList);
			workerThread = new System.Threading.Thread(monitor.DoWork);
			workerThread.Start();
		}

		/// <summary>
		/// Only signals the monitor, which then stops the tasks and makes onFinish report
		/// DiscoveryCanceled.
		/// </summary>
		public void CancelDiscovery()
		{
			Logging.i(WiFiDiscoverer.TAG, NO_ADDRESS, "Cancel wireless discovery. Set isCancelled flag to false.");

			if (null != monitor)
			{
				monitor.requestStop();
			}
		}

		public bool IsDiscovering()
		{
			return _isDiscovering;
		}

		/// <summary>
		/// Returns the live list that onDiscovery fills, not a copy, so its contents can change
		/// while discovery runs.
		/// </summary>
		public List<DiscoveredPrinter> GetDiscoveredPrinter()
		{
			return _discoveredPrinterList;
		}

		/// <summary>
		/// Returns the single address from the setting when present, and otherwise only the limited
		/// broadcast address. IPAddress.Parse throws on a malformed setting.
		/// </summary>
		private List<IPAddress> getBroadcastAddressList()
		{
			List<IPAddress> list = new List<IPAddress>();
			// The setting, when given, is the one address the request goes to (127.0.0.1 for a
			// printer on this machine).
			String address = Environment.GetEnvironmentVariable(DISCOVERY_ADDRESS_SETTING);
			if (!String.IsNullOrEmpty(address))
			{
				list.Add(IPAddress.Parse(address));
			}
            
            // BroadCast用のIPアドレスがとれていない問題が修正されるまでブロードキャストをnew
            if (list.Count == 0)
            {
                // Without the setting the only target is 255.255.255.255.
                list.Add(IPAddress.Broadcast);
            }
			return list;
		}


		/// <summary>
		/// Called on task threads. Contains uses DiscoveredPrinter's equality, so a printer that
		/// answers several rounds is listed once.
		/// </summary>
		private void onDiscovery(PrinterDiscoveryEventArgs e)
		{
			if (!_discoveredPrinterList.Contains(e.DiscoveredPrinter))
			{
				_discoveredPrinterList.Add(e.DiscoveredPrinter);
			}
		}

		/// <summary>
		/// Runs on the monitor thread. Clearing monitor and workerThread lets the next
		/// StartDiscovery begin a fresh run.
		/// </summary>
		private void onFinish(FinishEventArgs e)
		{
			if (e.Finished)
			{
				if (_discoveryHandler != null)
					_discoveryHandler.DiscoveryFinished();
			}
			else
			{
				if (_discoveryHandler != null)
					_discoveryHandler.DiscoveryCanceled();
			}
			if (_discoveredPrinterList.Count == 0)
			{
				Logging.w(WiFiDiscoverer.TAG, NO_ADDRESS, "No device found!");
			}
			_isDiscovering = false;
			monitor = null;
			workerThread = null;
		}
	}
}
