using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Threading;
using System.IO.Ports;
using System.Diagnostics;

namespace ObdaFen.Core.Serial
{
	public class SerialConnection
	{
		#region 'Member Variables'

		private SerialPort mSerialPort;
		private int mBaudRate;
		
		private SerialError mSerialError;

		private SerialProtocol mProtocol;
		private List<byte> mPIDS;
		private List<byte> mMessageByteBuffer;

		private bool mErrorOccurred;
		private string mLastErrorTime;
		private int mConnectionTimeout;

		private BackgroundWorker mReceiveWorker;

		#endregion

		#region 'Contructors'
		//Event fired on 'SerialDataReceived'
		public event SerialDataReceivedEventHandler SerialDataReceived
		{
			add { mSerialPort.DataReceived += value; }
			remove { mSerialPort.DataReceived -= value; }
		}

		public event SerialMessageHandler SerialMessageEvent;


		//Contructor
		public SerialConnection() 
		{
			//Create instance of a serial port
			mSerialPort = new SerialPort();
			// The error handler is attached before any port settings, so errors on a later opened
			// port are always recorded.
			mSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(OnSerialErrorReceived);

			//Initialize Member Variables
			mBaudRate = SERIAL_BAUD_RATES[2];

			// Frame is only a starting value; check HasErrorOccurred before trusting LastError.
			mSerialError = SerialError.Frame;
			mProtocol = SerialProtocol.None;
			mPIDS = new List<byte>();
			mMessageByteBuffer = new List<byte>();

			// This handler only signals the receive worker; decoding happens on the worker thread,
			// not on the serial event thread.
			mSerialPort.DataReceived += new SerialDataReceivedEventHandler(OnSerialPortDataReceived);

			mErrorOccurred = false;
			mConnectionTimeout = 10000;

			mReceiveWorker = new BackgroundWorker();
			mReceiveWorker.WorkerSupportsCancellation = true;
			mReceiveWorker.DoWork += new DoWorkEventHandler(ReceiveSerialDataDoWork);
			// Auto-reset, so one Set wakes the worker once; bursts of events that arrive before
			// the wait are handled by one read of all available bytes.
			mProcessRxDataEvent = new AutoResetEvent(false);
		}

		public SerialConnection(string portName, int baudRate, Parity parity, Handshake handshake)
			: this()
		{
			PortName = portName;
			// The BaudRate setter ignores values that are not in SERIAL_BAUD_RATES, so an
			// unsupported rate leaves the default of 9600.
			BaudRate = baudRate;
			Parity = parity;
			Handshake = handshake;
		}

		public SerialConnection(string portName, int baudRate, Parity parity, Handshake handshake, int rxTimeout, int txTimeout)
			: this(portName, baudRate, parity, handshake)
		{
			//Additional configurations
			ReadTimeout = rxTimeout;
			WriteTimeout = txTimeout;
		}
		#endregion

		#region 'Properties'
		//Get all names of the available serial ports
		public static string[] AvailablePorts { get
		{
			string[] ports = SerialPort.GetPortNames();
			if (ports != null && ports.Length > 0)
			{
				StringBuilder sb;
				for (int i = 0; i < ports.Length; ++i)
				{
					sb = new StringBuilder("COM");
					// Keeps only the digits after "COM", so a name such as "COM3x" becomes "COM3";
					// names with no digits stay as they are.
					if (ports[i].StartsWith("COM") && ports[i].Length > 3) //Valid port name can be COM followed by numbers or letters
					{
						//Add all digits to string builder object

						//Append trailing numbers to 'COM'
						for (int j = 3; j < ports[i].Length; ++j)
						{
							if (Char.IsDigit(ports[i][j]))
								sb.Append(ports[i][j]);
						}

						//Make sure there are trailing digits and update
						//the corresponding element in the array.
						if (sb.Length > 3)
							ports[i] = sb.ToString();
					}
				}

				// This is an ordinal string sort, so "COM10" comes before "COM2".
				Array.Sort<string>(ports);
			}
			return ports;
		} }

		//Serial baud rates supported by USB-Board v3.2,
		//PC to USB-Board serial port rates are as follows:
		// 0 -> 2400  baud
		// 1 -> 4800  baud
		// 2 -> 9600  baud
		// 3 -> 19200 baud
		// 4 -> 38400 baud
		// 5 -> 57600 baud
		// 6 -> 115200 baud
		// 7 -> 128000 baud
		public static int[] SERIAL_BAUD_RATES = new int[] {2400, 4800, 9600, 19200, 
																38400, 57600, 115200, 128000};
		//Get all available serial baud rates
		public static int[] AvailableBaudRates { get 
		{ return SERIAL_BAUD_RATES; } } 

		//Serial port configuration options
		public string PortName { get { return mSerialPort.PortName; } set { mSerialPort.PortName = value; } }
		public Parity Parity { get { return mSerialPort.Parity; } set { mSerialPort.Parity = value; } }
		public Handshake Handshake { get { return mSerialPort.Handshake; } set { mSerialPort.Handshake = value; } }
		public StopBits StopBits { get { return mSerialPort.StopBits; } set { mSerialPort.StopBits = value; } }
		public int DataBits { get { return mSerialPort.DataBits; } set { mSerialPort.DataBits = value; } }
		public bool RTSEnable { get { return mSerialPort.RtsEnable; } set { mSerialPort.RtsEnable = value;  } }

		//Get whether or not the CTS-Bit is high
		public bool IsCTSReady { get { return mSerialPort.CtsHolding; } }

		//Only allow baud rates that are supported by the SIM Board
		public int BaudRate 
		{
			get { return mBaudRate; } 
			set 
			{
				if (SERIAL_BAUD_RATES.Contains<int>(value))
				{
					mBaudRate = value;
					mSerialPort.BaudRate = value;
				}
			} 
		}

		//Get whether or not read data is available
		public bool IsRXDataAvailable { get { return mSerialPort.BytesToRead > 0; } }
		public int RXByteThreshold { get { return mSerialPort.ReceivedBytesThreshold; } set { mSerialPort.ReceivedBytesThreshold = value; } }

		//Get the amount of bytes in the RX/TX message queues
		public int RXBytesAvailable { get { return mSerialPort.BytesToRead; } }
		public int TXBytesAvailable { get { return mSerialPort.BytesToWrite; } }
	
		public Encoding Encoding { get { return mSerialPort.Encoding; } set { mSerialPort.Encoding = value; } }
		public string NewLine { get { return mSerialPort.NewLine; } set { mSerialPort.NewLine = value; } }

		//Get the last error that occurred
		public SerialError LastError { get { return mSerialError; } }
	
		/// <summary>
		/// Property accessor from mErrorOccurred boolean flag to please check this flag before accessing
		/// LastError or LastErrorTime
		/// </summary>
		public bool HasErrorOccurred { get { return mErrorOccurred; } }
	
		//Get the last error time
		public string LastErrorTime { get { return mLastErrorTime; } }
	
		//Get whether or not the serial port is currently open
		public bool IsOpen { get { return mSerialPort.IsOpen; } }

		//Get/set the amount of time to wait for a read operation to finish
		public int ReadTimeout { get { return mSerialPort.ReadTimeout; } set { mSerialPort.ReadTimeout = value; } }
		public int WriteTimeout { get { return mSerialPort.WriteTimeout; } set { mSerialPort.WriteTimeout = value; } }

		public SerialProtocol Protocol 
		{ 
			get { return mProtocol; } 
			set 
			{ 
				mProtocol = value;
				// The threshold sets how many received bytes raise DataReceived: 8 is the longest
				// MotoSim message (4 data bytes), and 10 applies to any other protocol.
				if (mProtocol == SerialProtocol.MotoSimSerialProtocol)
					RXByteThreshold = 8;
				else
					RXByteThreshold = 10;
			} 
		}

		public int ConnectionTimeout 
		{ get { return mConnectionTimeout; } set { if (value >= 100) mConnectionTimeout = value; } }

		public bool IsRXActive { get { return mReceiveWorker.IsBusy; } }

		#endregion


		#region 'Public Methods'
		//Open the serial port
		public bool OpenConnection(out string connectionError)
		{
			// Stays null on success; on failure it holds a short reason, and the return value is
			// always the real IsOpen state.
			connectionError = null;
			try
			{
				connectionError = null;
				mSerialPort.Open();
			}
			catch (System.UnauthorizedAccessException) { connectionError = "Unauthorized access!"; }
			catch (System.InvalidOperationException) { connectionError = "Invalid operation!"; }
			catch (System.Exception) { connectionError = "Check port settings!"; }

			return IsOpen;
		}

		//Close the serial port
		public void CloseConnection() 
		{ 
			if (IsOpen) 
				mSerialPort.Close(); 
		}

		//Fires when a serial error is received
		protected void OnSerialErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			mSerialError = e.EventType;
			mErrorOccurred = true;
			mLastErrorTime = string.Format("{0}:{1}:{2}:{3}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond);
		}

		private AutoResetEvent mProcessRxDataEvent; //Used to signal that data needs to be processed that was received on the serial port

		private void ReceiveSerialDataDoWork(object sender, DoWorkEventArgs e)
		{
			// The worker thread is raised above normal so bytes are taken off the port quickly.
			Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

			while (!mReceiveWorker.CancellationPending)
			{
				// The 1 s wait timeout lets the loop check for cancellation even when no data
				// arrives.
				if (mProcessRxDataEvent.WaitOne(1000))
				{
					byte[] rxData;
					if (ReadAllAvailableBytes(out rxData))
					{
						//We want to run a check only on the new serial message
						//-> We append the messages together
						mMessageByteBuffer.AddRange(rxData);

						switch (mProtocol)
						{
							case SerialProtocol.MotoSimSerialProtocol:
								{
									byte pid;
									int precision, interval;
									Messages.DataType datatype;
									byte[] data;
									bool isNegative;
									// Drains every complete message now in the buffer; with no
									// subscriber to SerialMessageEvent, nothing is decoded.
									while (SerialProtocols.GetMotoSimSerialMessage(ref mMessageByteBuffer, ref mPIDS, out pid, out data, out precision, out datatype, out isNegative, out interval)
										&& SerialMessageEvent != null)
									{
										SerialMessageEvent(pid, data, precision, datatype, isNegative, interval);
									}
								}
							break;

							case SerialProtocol.J1587:
								{
									// Detaching the handler stops all further wake-ups, so after
									// this the worker only loops on its timeout until cancelled.
									this.SerialDataReceived -= OnSerialPortDataReceived;
									throw new NotImplementedException("J1587 Protocol is currently not implemented!");
								}
							default:
								{
									this.SerialDataReceived -= OnSerialPortDataReceived;
								}
								break;
						}
					}
				}
			}
		}

		private void OnSerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			mProcessRxDataEvent.Set();
		}

		public void ReceiveRXMessages(bool state)
		{
			if (state && !mReceiveWorker.IsBusy)
			{
				Debug.WriteLine("RX -- Begin OnSerialDataReceived!");
				mReceiveWorker.RunWorkerAsync();
			}
			else if (!state && mReceiveWorker.IsBusy)
			{
				// Cancellation is only seen at the next loop check, which can take up to 1 s.
				mReceiveWorker.CancelAsync();
				Debug.WriteLine("RX -- End OnSerialDataReceived!");
			}
		}

		public bool ReadNextNChars(int n, out char[] buffer)
		{

			if (RXBytesAvailable < n)
			{
				buffer = null;
				return false;
			}
			else
			{
				buffer = new char[n];
				// SerialPort.Read can return fewer than n characters; since the return value is
				// not checked, the end of buffer may stay unfilled.
				mSerialPort.Read(buffer, 0, n);
				return true;
			}
		}

		public bool ReadNextNBytes(int n, out byte[] buffer)
		{
			if (RXBytesAvailable < n)
			{
				buffer = null;
				return false;
			}
			else
			{
				buffer = new byte[n];
				mSerialPort.Read(buffer, 0, n);
				return true;
			}
		}
		
		public bool ReadAllAvailableChars(out char[] buffer)
		{
			if (IsRXDataAvailable)
			{
				int amount = RXBytesAvailable;
				buffer = new char[amount];
				mSerialPort.Read(buffer, 0, buffer.Length);
				return true;
			}
			else
			{
				buffer = null;
				return false;
			}
		}

		public bool ReadAllAvailableBytes(out byte[] buffer)
		{
			if (IsRXDataAvailable)
			{
				int amount = RXBytesAvailable;
				buffer = new byte[amount];

				//Read all data to buffer
				mSerialPort.Read(buffer, 0, buffer.Length);

				return true;
			}
			else
			{
				buffer = null;
				return false;
			}
		}
		
		public bool ReadExisting(out string text)
		{
			if (IsRXDataAvailable)
			{
				text = mSerialPort.ReadExisting();
				return true;
			}
			else
			{
				text = null;
				return false;
			}
		}
		
		public bool ReadLine(out string text)
		{
			if (IsRXDataAvailable)
			{
				text = mSerialPort.ReadLine();
				return true;
			}
			else
			{
				text = null;
				return false;
			}
		}
		
		public bool ReadLine(out string text, int timeout)
		{
			// The caller's ReadTimeout is saved and put back on both the success path and the
			// timeout path.
			int rTimeout = (mSerialPort.ReadTimeout);
			try 
			{
				if (IsRXDataAvailable)
				{
					mSerialPort.ReadTimeout = timeout;
					text = mSerialPort.ReadLine();
					mSerialPort.ReadTimeout = rTimeout;
					return true;
				}
				else
				{
					text = null;
					return false;
				}
			}
			catch (TimeoutException) 
			{
				mSerialPort.ReadTimeout = rTimeout;
				text = null;
				return false;
			}
		}

		public void WriteBytes(byte[] buffer)
		{
			mSerialPort.Write(buffer, 0, buffer.Length);
		}

		public void Write(string text)
		{
			mSerialPort.Write(text);
		}
		
		public void Write(char[] buffer)
		{
			mSerialPort.Write(buffer, 0, buffer.Length);
		}

		public void FlushRXQueue()
		{
			mSerialPort.DiscardInBuffer();
		}

		public void FlushTXQueue()
		{
			mSerialPort.DiscardOutBuffer();
		}

		public bool AddSerialMessage(byte pid)
		{
			// Duplicates are rejected, so each pid is in the list at most once.
			if (mPIDS.Contains(pid))
				return false;
			else
			{
				mPIDS.Add(pid);
				return true;
			}
		}
		public bool AddSerialMessage(int pid)
		{
			// Only ids from 0 to 255 fit the one-byte pid of a serial message; other values return
			// false without change.
			if (pid >= 0 && pid <= 0xFF)
			{
				return AddSerialMessage((byte)pid);
			}
			else return false;
		}

		public bool RemoveSerialMessage(byte pid)
		{
			return mPIDS.Remove(pid);
		}
		public bool RemoveSerialMessage(int pid)
		{
			if (pid >= 0 && pid <= 0xFF)
			{
				return RemoveSerialMessage((byte)pid);
			}
			else return false;
		}

		public void RemoveAllSerialMessages()
		{
			mPIDS.Clear();
		}
		#endregion
	}
}
