/*
 * Holds the result of an event read: when it happened, a message, and the events, all fixed at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obtanix.Automation
{
    /// <summary>
    /// The object returned after attempting an Events update.
    /// </summary>
    public class EventValue
    {
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;
        private readonly List<Event> _events;

        /// <summary>
        /// The list is kept by reference, not copied, so items the caller adds to it later appear
        /// in Data and ToString.
        /// </summary>
        public EventValue(DateTime timeStamp, string errorMessage, List<Event> events)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _events = events;
        }

        public DateTime TimeStamp
        {
            get
            {
                return _timeStamp;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
        }

        /// <summary>
        /// Returns a new array on each call, so changing the array does not change the stored list.
        /// </summary>
        public Event[] Data
        {
            get
            {
                return _events.ToArray();
            }
        }

        /// <summary>
        /// An empty list gives "No events"; otherwise there is one line per event and the text ends
        /// with a newline.
        /// </summary>
        public override string ToString()
        {
            if (_events.Count == 0)
                return "No events";

            StringBuilder build = new StringBuilder();
            foreach (Event eve in _events)
            {
                build.Append(eve.ToString() + "\n");
            }
            return build.ToString();
        }
    }
}
