using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Obtanix.Servlink.Serial;

namespace Obtanix.SerialCommunication
{
	/// <summary>
	/// A serial port (or a modem call's comm handle) as a Servlink channel. A reader thread buffers
	/// received bytes and raises DataAvailable with the count waiting to be read.
	/// </summary>
	public sealed class SerialPortStream : Stream, IChannel
	{
		private const int ReadPollMilliseconds = 200;

		private readonly SerialPort _port;
		private readonly Stream _inner;
		private readonly Queue<byte> _received = new Queue<byte>();
		private readonly Thread _readerThread;
		private volatile bool _closed;

		public event Action<int> DataAvailable;
		public event Action<string> DiagnosticEventOccurred;

		public static SerialPortStream CreateSerialPort(string portName)
		{
			var port = new SerialPort(portName) { ReadTimeout = ReadPollMilliseconds };
			port.Open();
			return new SerialPortStream(port, port.BaseStream);
		}

		public SerialPortStream(IntPtr commHandle)
			: this(null, new FileStream(new SafeFileHandle(commHandle, false), FileAccess.ReadWrite, 1))
		{
		}

		private SerialPortStream(SerialPort port, Stream inner)
		{
			_port = port;
			_inner = inner;
			_readerThread = new Thread(ReadLoop) { IsBackground = true, Name = "SerialPortStream " + port?.PortName };
			_readerThread.Start();
		}

		public int BaudRate
		{
			get => _port?.BaudRate ?? 0;
			set
			{
				if (_port != null)
				{
					_port.BaudRate = value;
				}
			}
		}

		public Stream Output => this;

		public void AbortPendingIo()
		{
			lock (_received)
			{
				_received.Clear();
			}
			if (_port != null && _port.IsOpen)
			{
				_port.DiscardInBuffer();
				_port.DiscardOutBuffer();
			}
		}

		public override void Close()
		{
			if (!_closed)
			{
				_closed = true;
				try
				{
					if (_port != null) _port.Close(); else _inner.Close();
				}
				catch (IOException)
				{
				}
			}
			base.Close();
		}

		private void ReadLoop()
		{
			var buffer = new byte[256];
			while (!_closed)
			{
				int count;
				try
				{
					count = _inner.Read(buffer, 0, buffer.Length);
				}
				catch (TimeoutException)
				{
					continue;
				}
				catch (Exception e)
				{
					if (!_closed)
					{
						DiagnosticEventOccurred?.Invoke("Serial read failed: " + e.Message);
					}
					return;
				}
				if (count <= 0)
				{
					continue;
				}
				int available;
				lock (_received)
				{
					for (int i = 0; i < count; ++i)
					{
						_received.Enqueue(buffer[i]);
					}
					available = _received.Count;
				}
				DataAvailable?.Invoke(available);
			}
		}

		#region Stream

		public override bool CanRead => !_closed;
		public override bool CanWrite => !_closed;
		public override bool CanSeek => false;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

		public override int Read(byte[] buffer, int offset, int count)
		{
			lock (_received)
			{
				int read = 0;
				while (read < count && _received.Count > 0)
				{
					buffer[offset + read++] = _received.Dequeue();
				}
				return read;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			_inner.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			_inner.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();

		#endregion
	}
}
