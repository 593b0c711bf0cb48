using System;
using System.IO;
using Obtanix.Servlink.Serial.Encoding;

namespace Obtanix.Servlink.Serial
{
	/// <summary>
	/// Tracks one request and its reply, covering send time, timeout, retry budget and delivery of
	/// the reply.
	/// </summary>
	internal sealed class MessageExchange
	{
		public delegate void CompletedDelegate(ushort exchangeId, byte[] serverMessage, DateTime whenCompleted);

		public MessageExchange(ushort exchangeId, byte[] requestMessage, TimeSpan maxResponseTime, int maxRetryCount,
			int priority, CompletedDelegate messagesExchanged)
		{
			_exchangeId = exchangeId;
			_requestMessage = requestMessage;
			_maxResponseTime = maxResponseTime;
			RetriesRemaining = maxRetryCount;
			Priority = priority;
			_completed = messagesExchanged;
		}

		public int Priority { get; }

		/// <summary>
		/// Pending means the request has been sent and no reply has been stored yet.
		/// </summary>
		public bool IsPending => (_outPacket != null) && (_replyData == null);

		// The request message that caused this message exchange was canceled.  If we haven't
		// communicated with the server yet, don't bother.  While there's a way to execute an
		// "abort" for the message exchange, if we don't execute the message exchange then
		// we can't possibly cause a race condition with MessagesExchanged( ) for a message
		// that was aborted.
		public void Abort()
		{
			_completed = null;
		}

		public bool Aborted => _completed == null;

		private int RetriesRemaining
		{
			set
			{
				// A negative count turns off retry limiting, so the exchange may be resent without
				// end.
				_retryLimitingEnabled = (value >= 0);
				_retriesRemaining = value;
			}
		}

		public void Send(Stream output, int sequenceNumber)
		{
			_outPacket = Packet.CreateMessage(sequenceNumber, _requestMessage);
			Send(output);
		}

		private void Send(Stream output)
		{
			try
			{
				_outPacket.WriteTo(output);
				// The deadline is counted from the latest write, so each resend gets a full
				// response window.
				_timeoutTime = DateTime.Now.Add(_maxResponseTime);
			}
			catch (IOException e)
			{
				throw new IOException(GetType() + ".send( ) failure", e);
			}
		}

		// Returns false if the packet requested is not one that was sent by way of this message
		// exchange, or if the packet was already responded to by the server.
		public bool ResendIf(int sequenceNumber, Stream output)
		{
			// Calling this before Send throws, because _outPacket is still null.
			if (!_outPacket.HasSequenceNumber(sequenceNumber) || (_replyData != null))
			{
				return false;
			}
			Send(output);
			return true;
		}

		public void Resend(Stream output)
		{
			Send(output);
			// The count stops at zero and never goes negative, which keeps RetryLimitExceeded true
			// once it has been reached.
			if (_retriesRemaining > 0)
			{
				--_retriesRemaining;
			}
		}

		public bool TimedOut(DateTime now)
		{
			return now.CompareTo(_timeoutTime) > 0;
		}

		public bool RetryLimitExceeded => _retryLimitingEnabled && (_retriesRemaining <= 0);

		// If the reply is not one that was requested of by this MessageExchange, or if
		// the MessageExchange already has a reply (e.g. due to a time out) then the
		// response is rejected and false is returned.
		public bool StoreReply(int sequenceNumber, byte[] replyData)
		{
			// The first reply to arrive wins; any duplicate or late reply is rejected.
			if (!_outPacket.HasSequenceNumber(sequenceNumber) || (_replyData != null))
			{
				return false;
			}
			_completedTime = DateTime.Now;
			_replyData = replyData;
			return true;
		}

		// Users of this mechanism will have their MessagesExchanged( ) function invoked
		// with the response.
		public void DeliverReply()
		{
			if (_replyData == null)
			{
				return;
			}
			// Throws if called after Abort, because _completed is then null, so check Aborted
			// first.
			_completed(_exchangeId, _replyData, _completedTime);
		}

		private readonly ushort _exchangeId;
		private readonly byte[] _requestMessage;
		private readonly TimeSpan _maxResponseTime;
		private CompletedDelegate _completed;
		private DateTime _timeoutTime;
		private bool _retryLimitingEnabled;
		private int _retriesRemaining;
		private byte[] _replyData;
		private Packet _outPacket;
		private DateTime _completedTime;
	}
}
