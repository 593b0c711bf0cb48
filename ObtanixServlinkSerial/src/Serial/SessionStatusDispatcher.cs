/*
 * Keeps a list of session observers and passes each session event to all of them synchronously on
 * the caller's thread, in the order they were added.
 */
using System.Collections.Generic;

namespace Obtanix.Servlink.Serial
{
	internal class SessionStatusDispatcher
	{
		/// <summary>
		/// Duplicates are allowed, so an observer added twice is notified twice; Remove takes out
		/// only its first occurrence.
		/// </summary>
		public void Add(ISessionObserver observer)
		{
			_observers.Add(observer);
		}

		public void Remove(ISessionObserver observer)
		{
			_observers.Remove(observer);
		}

		public void IndicateConnected(Session session)
		{
			_observers.ForEach(observer => observer.SessionConnected(session));
		}

		public void IndicateReconnecting(Session session)
		{
			_observers.ForEach(observer => observer.SessionReconnecting(session));
		}

		public void IndicateDiagnosticEvent(DiagnosticEventEnum diagnosticEvent, string message)
		{
			_observers.ForEach(observer => observer.DiagnosticEvent(diagnosticEvent, message));
		}

		public void IndicateBaudRateChanged(int baudRate)
		{
			_observers.ForEach(observer => observer.BaudRateChanged(baudRate));
		}

		public void IndicateTelephoneCallStatusChanged(TelephoneCallStatus status)
		{
			_observers.ForEach(observer => observer.TelephoneCallStatusChanged(status));
		}

		private List<ISessionObserver> _observers = new List<ISessionObserver>();
	}
}
