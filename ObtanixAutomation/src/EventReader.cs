using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Updating;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    internal class EventReader
    {
        private readonly Action _eventsRead;
        private readonly IEventStatusParameter _parameter;
        private readonly List<Event> _eventStructures = new List<Event>();
        /// <summary>
        /// MinValue marks that no read has completed yet.
        /// </summary>
        private DateTime _timeStamp = DateTime.MinValue;


        internal EventReader(string eventParameterName, IParameterDocument parameterDocument, Action eventsRead)
        {
            _eventsRead = eventsRead;
            // Finds the Event parameter name and grabs the parameter
            ParameterName name = new ParameterName(eventParameterName);
            _parameter = parameterDocument.GetEventStatusParameter(name);
            if (_parameter == null)
            {
                // this is not ok, throw
                throw new ArgumentException("Event parameter cannot be found.");
            }

            // Adds EventStatusChanged to the StatusChanged event
            // and then calls the update method.
            _parameter.StatusChanged += this.EventStatusChanged;
            // The handler is attached before the update is requested so a quick reply is not
            // missed.
            _parameter.UpdateValue();
        }

        // The getter the user calls to get events
        internal EventValue Events
        {
            get
            {
                return new EventValue(_timeStamp,
                                      _timeStamp == DateTime.MinValue ? "No events available." : string.Empty,
                                      _eventStructures);
            }
        }

        private void EventStatusChanged(IStructure[] values)
        {
            // Detached on the first notification, so each reader collects one snapshot only.
            _parameter.StatusChanged -= this.EventStatusChanged;

            // Local time of when the events arrived, not when they were logged on the device.
            _timeStamp = DateTime.Now; 

            foreach (IStructure value in values)
            {
                _eventStructures.Add(new Event(_parameter, value));
            }

            // notifies the caller that the events have been read
            _eventsRead();
        }
    }
}
