/*
 * Produces a serial channel by dialing a number on a named TAPI line. CreateChannel opens the line
 * and starts the call, and TAPI reports progress through CallStateChanged. That handler relays
 * call status to observers and, on Connected, wraps the call's comm handle in a SerialPortStream
 * and hands it to the created callback. Disconnected, Idle or a failed dial close the line and
 * report through the failed callback. TAPI callbacks are posted again to the synchronization
 * context captured at construction, so the builder's state is touched only on that context.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Obtanix.SerialCommunication;
using Obtanix.Servlink.Telephone;

namespace Obtanix.Servlink.Serial
{
	internal sealed class TelephonePortBuilder : IChannelBuilder
	{
		private const string TraceCategory = "Servlink Telephone";

		public TelephonePortBuilder(string lineName, string phoneNumber, SessionStatusDispatcher statusDispatcher)
		{
			if (string.IsNullOrEmpty(phoneNumber)) {
				throw new ArgumentException("Can't connect without a phone number");
			}
			// Captured here, so the builder must be created on the context that should receive the
			// channel and status callbacks.
			_synchronizationContext = SynchronizationContext.Current;
			_statusDispatcher = statusDispatcher;
			_lineName = lineName;
			_phoneNumber = phoneNumber;
			_tapi = new TapiManager("Toolkit");
			if (!_tapi.Initialize()) {
				Trace.WriteLine("Unable to initialize the TAPI subsystem.", TraceCategory);
				throw new Exception("Unable to initialize the TAPI subsystem.");
			}
		}

		#region IChannelBuilder

		public void Dispose()
		{
			CloseLine();
			_tapi.Shutdown();
		}

		/// <summary>
		/// Only a failure while starting is thrown back to the caller, after the line is closed;
		/// later failures arrive through failed.
		/// </summary>
		public void CreateChannel(Action<IChannel> created, Action<Exception> failed)
		{
			_channelCreated = created;
			_createFailed = failed;
			try {
				OpenLine();
				OpenCall();
			}
			catch (Exception e) {
				Trace.WriteLine(e, TraceCategory);
				CloseLine();
				throw;
			}
		}

		public void Abort()
		{
			CloseLine();
			_channelCreated = null;
			_createFailed = null;
		}

		public string ChannelName {
			get { return _lineName; }
		}

		#endregion

		private bool IsDisposed {
			get { return _tapi.IsDisposed; }
		}

		private void OpenLine()
		{
			// A line left open from an earlier attempt is reused.
			if (_line != null) {
				return;
			}
			_line = _tapi.GetLineByName(_lineName, false);
			if (_line == null) {
				string message = string.Format("Unable to access the TAPI Line named {0}.  Call cannot be placed.", _lineName);
				Trace.WriteLine(message, TraceCategory);
				throw new ApplicationException(message);
			}
			_line.CallStateChanged += CallStateChanged;
			_line.Changed += LineChanged;
			_line.Open(MediaModes.DataModem);
		}

		private void OpenCall()
		{
			// When a call is already connected, no new call is dialed and its comm handle is
			// opened directly.
			if (_call != null && _call.CallState == CallState.Connected) {
				OpenSerialPort();
				return;
			}
			string dialableNumber = _line.TranslateNumber(_phoneNumber, TranslationOptions.None).DialableNumber;
			_line.BeginMakeCall(dialableNumber, null, new MakeCallParams(), MakeCallCompleted);
		}

		private void MakeCallCompleted(TapiCall call)
		{
			// Called from TAPI's thread; the method posts itself to the captured context and does
			// its work when it runs there.
			if (SynchronizationContext.Current != _synchronizationContext) {
				_synchronizationContext.Post(s => MakeCallCompleted(call), null);
				return;
			}
			if (IsDisposed) {
				return;
			}
			if (call == null) {
				OpenFailed(new ApplicationException("Call could not be made."));
			}
			_call = call;
		}

		private void CallStateChanged(object sender, CallStateEventArgs args)
		{
			if (SynchronizationContext.Current != _synchronizationContext) {
				_synchronizationContext.Post(s => CallStateChanged(sender, args), null);
				return;
			}
			if (IsDisposed) {
				return;
			}
			_statusDispatcher.IndicateDiagnosticEvent(DiagnosticEventEnum.EventLogAndDebug, args.CallState.ToString());
			switch (args.CallState) {
				case CallState.Dialtone:
				_statusDispatcher.IndicateTelephoneCallStatusChanged(TelephoneCallStatus.Dialtone);
				break;
				case CallState.Dialing:
				_statusDispatcher.IndicateTelephoneCallStatusChanged(TelephoneCallStatus.Dialing);
				break;
				case CallState.Proceeding:
				_statusDispatcher.IndicateTelephoneCallStatusChanged(TelephoneCallStatus.Proceeding);
				break;
				case CallState.Ringback:
				_statusDispatcher.IndicateTelephoneCallStatusChanged(TelephoneCallStatus.Ringback);
				break;
				case CallState.Busy:
				_statusDispatcher.IndicateTelephoneCallStatusChanged(TelephoneCallStatus.Busy);
				break;
				case CallState.Connected:
				_statusDispatcher.IndicateDiagnosticEvent(DiagnosticEventEnum.Debugging, "Telephone modems connected");
				_statusDispatcher.IndicateTelephoneCallStatusChanged(TelephoneCallStatus.Connected);
				OpenSerialPort();
				break;
				case CallState.Disconnected:
				OpenFailed(new ApplicationException("Call was disconnected."));
				break;
				case CallState.Idle:
				OpenFailed(new ApplicationException());
				break;
			}
		}

		private void OpenSerialPort()
		{
			// Both callbacks are cleared after a delivery or a failure, so a Connected event with
			// no request pending opens nothing, and only the first outcome of a request is
			// reported.
			if (_channelCreated == null || _createFailed == null) {
				return;
			}
			try {
				var serialStream = new SerialPortStream(_call.GetCommHandle());
				_channelCreated(serialStream);
				_createFailed = null;
				_channelCreated = null;
			}
			catch (Exception e) {
				OpenFailed(e);
			}
		}

		private void OpenFailed(Exception e)
		{
			// The line is closed even when no request is pending, so a late Disconnected or Idle
			// still releases it.
			CloseLine();
			if (_channelCreated == null || _createFailed == null) {
				return;
			}
			_createFailed(e);
			_createFailed = null;
			_channelCreated = null;
		}

		private void CloseLine()
		{
			if (_line == null) {
				return;
			}
			// Close is skipped for a line that is not open, but the line object is still disposed
			// and dropped, so the next OpenLine fetches it again.
			if (_line.IsOpen) {
				_line.Close();
			}
			_line.Dispose();
			_line = null;
		}

		private void LineChanged(object sender, LineInfoChangeEventArgs args)
		{ }

		private readonly SynchronizationContext _synchronizationContext;
		private readonly string _lineName;
		private readonly string _phoneNumber;
		private readonly SessionStatusDispatcher _statusDispatcher;
		private readonly TapiManager _tapi;
		private TapiCall _call;
		private TapiLine _line;
		private Action<IChannel> _channelCreated;
		private Action<Exception> _createFailed;
	}
}
