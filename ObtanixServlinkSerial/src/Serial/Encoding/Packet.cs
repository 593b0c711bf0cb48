using System;
using System.Collections.Generic;
using System.IO;

namespace Obtanix.Servlink.Serial.Encoding
{
	/// <summary>
	/// One serial frame: flag, byte-stuffed (type, sequence number, data, CRC-16 big-endian), flag.
	/// </summary>
	internal sealed class Packet
	{
		public enum PacketType : byte
		{
			Connect = 1,
			Message = 2,
			Resend = 3
		}

		public const byte Flag = 0x7E;
		public const byte Escape = 0x7D;
		private const byte EscapeMask = 0x20;

		public Packet(PacketType type, int sequenceNumber, byte[] data)
		{
			Type = type;
			SequenceNumber = (byte)sequenceNumber;
			Data = data ?? new byte[0];
		}

		public static Packet CreateConnect()
		{
			return new Packet(PacketType.Connect, 0, null);
		}

		public static Packet CreateMessage(int sequenceNumber, byte[] data)
		{
			return new Packet(PacketType.Message, sequenceNumber, data);
		}

		public PacketType Type { get; }

		public byte SequenceNumber { get; }

		public byte[] Data { get; }

		public bool HasSequenceNumber(int sequenceNumber)
		{
			return SequenceNumber == (byte)sequenceNumber;
		}

		public void WriteTo(Stream output)
		{
			var body = new List<byte>(Data.Length + 4) { (byte)Type, SequenceNumber };
			body.AddRange(Data);
			ushort crc = Crc16(body, body.Count);
			body.Add((byte)(crc >> 8));
			body.Add((byte)crc);
			var frame = new List<byte>(body.Count * 2 + 2) { Flag };
			foreach (byte b in body)
			{
				if (b == Flag || b == Escape)
				{
					frame.Add(Escape);
					frame.Add((byte)(b ^ EscapeMask));
				}
				else
				{
					frame.Add(b);
				}
			}
			frame.Add(Flag);
			output.Write(frame.ToArray(), 0, frame.Count);
			output.Flush();
		}

		/// <summary>
		/// CRC-16/CCITT (polynomial 0x1021, initial value 0xFFFF).
		/// </summary>
		private static ushort Crc16(IList<byte> bytes, int count)
		{
			ushort crc = 0xFFFF;
			for (int i = 0; i < count; ++i)
			{
				crc ^= (ushort)(bytes[i] << 8);
				for (int bit = 0; bit < 8; ++bit)
				{
					crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
				}
			}
			return crc;
		}

		/// <summary>
		/// Reassembles frames from received bytes, one byte at a time.
		/// </summary>
		public sealed class Decoder
		{
			public event Action<Packet> PacketReceived;
			public event Action CorruptPacket;
			public event Action FramingError;

			private readonly List<byte> _body = new List<byte>();
			private bool _inFrame;
			private bool _escaped;

			public void Accept(byte b)
			{
				if (b == Flag)
				{
					// A flag both ends a frame and may start the next; empty frames are ignored.
					if (_inFrame && _body.Count > 0)
					{
						Complete();
					}
					_inFrame = true;
					_escaped = false;
					_body.Clear();
					return;
				}
				if (!_inFrame)
				{
					FramingError?.Invoke();
					_inFrame = true;
					_body.Clear();
					return;
				}
				if (_escaped)
				{
					_escaped = false;
					_body.Add((byte)(b ^ EscapeMask));
				}
				else if (b == Escape)
				{
					_escaped = true;
				}
				else
				{
					_body.Add(b);
				}
			}

			private void Complete()
			{
				int count = _body.Count;
				if (_escaped || count < 4 || !Enum.IsDefined(typeof(PacketType), _body[0]) ||
					Crc16(_body, count - 2) != (ushort)((_body[count - 2] << 8) | _body[count - 1]))
				{
					_body.Clear();
					CorruptPacket?.Invoke();
					return;
				}
				byte[] data = _body.GetRange(2, count - 4).ToArray();
				var packet = new Packet((PacketType)_body[0], _body[1], data);
				_body.Clear();
				PacketReceived?.Invoke(packet);
			}
		}
	}
}
