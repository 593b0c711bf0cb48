using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Buffer for storing the trend data
    /// </summary>
    public abstract class DataLogBuffer : IDisposable
    {
        #region EventInstance

        /// <summary>
        /// Types of events that may be logged.
        /// </summary>
        public enum Event
        {
            /// <summary>
            /// Log started.
            /// </summary>
            Start,

            /// <summary>
            /// Log stopped.
            /// </summary>
            Stop,

            /// <summary>
            /// Reached security lockout for reconnecting to the ECM.
            /// </summary>
            Reconnecting,

            /// <summary>
            /// Reconnected to the ECM.
            /// </summary>
            Reconnected,

            /// <summary>
            /// Login process marked security as locked.
            /// </summary>
            SecurityLockout,

            /// <summary>
            /// User logged in or out or new ECM connection restored security.
            /// </summary>
            SecurityLevelChaged,

            /// <summary>
            /// The sample rate for a data log has been changed.
            /// </summary>
            SampleRateChanged
        }

        /// <summary>
        /// Data log event instance.
        /// </summary>
        public struct EventInstance
        {
            /// <summary>
            /// Type of event that occurred.
            /// </summary>
            public Event Event;

            /// <summary>
            /// Time of the event.
            /// </summary>
            public DateTime Time;

            /// <summary>
            /// Event instance constructor.
            /// </summary>
            /// <param name="e">Event type</param>
            /// <param name="time">Time of the event</param>
            public EventInstance(Event e, DateTime time)
            {
                Event = e;
                Time = time;
            }
        }

        #endregion

        #region Public

        // Default capacity of the buffer.
        private const int DefaultMinimumCapacity = 256;

        //this is if there is a specific exception reported during the write
        private Action<Exception> _onStorageFailure;

        /// <summary>
        /// Sample buffers per parameter.
        /// </summary>
        private Dictionary<ToolParameterName, List<ParameterValueSample>> _valueBuffers = new Dictionary<ToolParameterName, List<ParameterValueSample>>();

        /// <summary>
        /// Logged events.
        /// </summary>
        private List<EventInstance> _events = new List<EventInstance>(DefaultMinimumCapacity);

        /// <summary>
        /// Time of the latest stored data.
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.MaxValue;

        /// <summary>
        /// Minimum capacity of the buffers.
        /// </summary>
        private int _minimumCapacity = DefaultMinimumCapacity;

        /// <summary>
        /// Data log buffer constructor.
        /// </summary>
        /// <param name="onStorageFailure">onStorage Failure</param>
        public DataLogBuffer(Action<Exception> onStorageFailure)
        {
            _onStorageFailure = onStorageFailure;
        }


        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public virtual void Dispose()
        {
            IsDataLogStarted = false;
        }

        /// <summary>
        /// Used by the DataLogProvider to control logging
        /// </summary>
        public bool IsDataLogStarted { get; set; }

        /// <summary>
        /// true if there was an error on data storage
        /// </summary>
        public virtual bool HasStorageFailure { get; set; }

        /// <summary>
        /// Gets time of the earliest data
        /// </summary>
        public virtual DateTime OriginalStartTime
        {
            get
            {
                foreach (EventInstance evt in _events)
                {
                    if (evt.Event == Event.Start)
                    {
                        return evt.Time;
                    }
                }

                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Gets the time of the latest data that has been stored.
        /// </summary>
        public DateTime LastUpdateTime
        {
            get { return _lastUpdateTime; }
            protected set { _lastUpdateTime = value; }
        }

        /// <summary>
        /// Called to adjust the sample time when a session reconnects.
        /// </summary>
        public void SessionsReconnecting()
        {
            _lastUpdateTime = PreciseClock.Now;
        }

        /// <summary>
        /// Gets whether any data was stored.
        /// </summary>
        public bool HasData
        {
            get { return _lastUpdateTime != DateTime.MaxValue; }
        }

        /// <summary>
        /// Gets or sets the minimum capacity of the buffers.
        /// </summary>
        public int MinimumCapacity
        {
            get { return _minimumCapacity; }

            set
            {
                int oldMinimum = MinimumCapacity;
                if (value <= oldMinimum)
                {
                    return;  // Only increasing capacity is supported.
                }

                try
                {
                    foreach (List<ParameterValueSample> buffer in _valueBuffers.Values)
                    {
                        buffer.Capacity = Math.Max(buffer.Capacity, value);
                    }

                    _events.Capacity = Math.Max(_events.Capacity, value);
                }
                catch (OutOfMemoryException)
                {
                    // If we catch an OutOfMemexception, restore the capacity to the old reliable values and rethrow.
                    foreach (List<ParameterValueSample> buffer in _valueBuffers.Values)
                    {
                        buffer.Capacity = oldMinimum;
                    }

                    _events.Capacity = value;
                    throw;
                }

                _minimumCapacity = value;
            }
        }

        /// <summary>
        /// Iterates through the samples of the given parameter that fall within the given time period.
        /// </summary>
        /// <param name="name">Parameter to iterate the sample of.</param>
        /// <param name="startTime">Start time of the time period to iterate through.</param>
        /// <param name="duration">Duration of the time period to iterate through.</param>
        /// <param name="action">Callback to invoke for each parameter value sample.</param>
        public virtual void IterateSamples(ToolParameterName name, DateTime startTime, TimeSpan duration, Action<ParameterValueSample> action)
        {
            DateTime endTime = startTime + duration;

            List<ParameterValueSample> samples = _valueBuffers[name];

            ParameterValueSample before = ParameterValueSample.Invalid;
            foreach (ParameterValueSample cur in samples)
            {
                if (cur.Time < startTime)
                {
                    before = cur;
                }
                else
                {
                    if (before.HasValue)
                    {
                        action(before);
                        before = ParameterValueSample.Invalid;
                    }

                    action(cur);
                    if (cur.Time > endTime)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Iterates through the samples that fall within the given time period. Action is called once for each parameter
        /// in a chronological order
        /// </summary>
        /// <param name="startTime">Start time of the time period to iterate through.</param>
        /// <param name="duration">Duration of the time period to iterate through.</param>
        /// <param name="action">Callback to invoke for each set of parameter value samples</param>
        public virtual void IterateSamples(DateTime startTime, TimeSpan duration, ParameterValueSampleDelegate action)
        {
            Dictionary<ToolParameterName, int> startIndexes = FindDataBufferStartIndex(startTime);

            while (true)
            {
                // Find the indexes for the newest sample
                List<ToolParameterName> nextSampleParameters = GetNextChronologicalSample(startIndexes);

                // No new sample found, we are done
                if (nextSampleParameters.Count <= 0)
                {
                    break;
                }

                // Call the action on these samples and increment the indexes
                foreach (ToolParameterName paramName in nextSampleParameters)
                {
                    action(paramName, _valueBuffers[paramName][startIndexes[paramName]]);
                    startIndexes[paramName]++;
                }
            }
        }

        /// <summary>
        /// Finds the starting index per buffer, given the starting time of interest
        /// </summary>
        /// <param name="startTime">time of interest to find the start index for.</param>
        /// <returns>a dictionary with the keys being the buffer names and values being the start indexes</returns>
        private Dictionary<ToolParameterName, int> FindDataBufferStartIndex(DateTime startTime)
        {
            var startIndexes = new Dictionary<ToolParameterName, int>();

            foreach (ToolParameterName name in _valueBuffers.Keys)
            {
                int i = 0;

                // Advance counter while the sample time is smaller than the given starting time
                while (i < _valueBuffers[name].Count && _valueBuffers[name][i].Time < startTime)
                {
                    i++;
                }
                
                startIndexes.Add(name, i);
            }

            return startIndexes;
        }

        /// <summary>
        /// Gets the next chronological samples so that the repeat time is irrelevant.
        /// </summary>
        /// <param name="startIndexes">Starting indexes per buffer. Buffers that won't be included in the final list of ToolParameterNames won't have an entry in the Dictionary.</param>
        /// <returns>A list of ToolParameterName's to sample at the time specified in the startIndexs parameter.</returns>
        private List<ToolParameterName> GetNextChronologicalSample(Dictionary<ToolParameterName, int> startIndexes)
        {
            // Container for the ToolParameterName's that will be returned
            var returnNames = new List<ToolParameterName>();

            // Find the sample time minimum to return (newest time from those remaining to sample)
            DateTime sampleToSampleTimeNewest = DateTime.MaxValue;

            foreach (KeyValuePair<ToolParameterName, List<ParameterValueSample>> obj in _valueBuffers)
            {
                ToolParameterName name = obj.Key;

                // Check if this buffer has been sampled
                if (!startIndexes.ContainsKey(name))
                {
                    // Not present in the startIndexes dictionary
                    continue;
                }

                // Check if we are not at the end of the buffer
                if (obj.Value.Count <= startIndexes[name])
                {
                    // We don't have anymore samples for this buffer
                    continue;
                }

                int currentIndex = startIndexes[name];
                ParameterValueSample sampleToSample = obj.Value[currentIndex];

                // We found a newer sample, update our pointer
                if (sampleToSampleTimeNewest > sampleToSample.Time)
                {
                    sampleToSampleTimeNewest = sampleToSample.Time;
                    returnNames.Clear();
                    returnNames.Add(name);
                    continue;
                }

                // Check for a similarly new sample which can be processed at the same time
                if (sampleToSampleTimeNewest == sampleToSample.Time)
                {
                    returnNames.Add(name);
                }
            }

            return returnNames;
        }

        /// <summary>
        /// Iterates through the event instances that fall within the given time period.
        /// </summary>
        /// <param name="startTime">Start time of the time period to iterate through.</param>
        /// <param name="duration">Duration of the time period to iterate through.</param>
        /// <param name="action">Callback to invoke for each event instance.</param>
        public virtual void IterateEvents(DateTime startTime, TimeSpan duration, Action<EventInstance> action)
        {
            foreach (EventInstance evt in _events)
            {
                if (evt.Time < startTime)
                {
                    continue;
                }

                if (evt.Time > startTime + duration)
                {
                    break;
                }

                action(evt);
            }
        }

        /// <summary>
        /// Marks the time when time stamping of stored data, and sets the initial set of samples.
        /// </summary>
        public void Start()
        {
            HasStorageFailure = false;

            _lastUpdateTime = PreciseClock.Now;
            _events.Add(new EventInstance(Event.Start, _lastUpdateTime));
            IsDataLogStarted = true;
        }

        /// <summary>
        /// Stops all logging.
        /// </summary>
        public virtual void Stop()
        {
            DateTime breakTime = PreciseClock.Now;
            _events.Add(new EventInstance(Event.Stop, breakTime));
            InsertBreakInData(breakTime);

            IsDataLogStarted = false;
        }

        /// <summary>
        /// Adds parameter to log buffer
        /// </summary>
        /// <param name="name">Name of the parameter</param>
        /// <param name="paramDesc">Parameter descriptor of the parameter to log.</param>
        public void Add(ToolParameterName name, ParameterDescriptor paramDesc)
        {
            if (!_valueBuffers.ContainsKey(name))
            {
                _valueBuffers.Add(name, new List<ParameterValueSample>(_minimumCapacity));
            }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Called after a sample has been added to a buffer.
        /// </summary>
        /// <param name="parameterValueSamples">Buffer the sample was added to.</param>
        protected abstract void SampleAdded(List<ParameterValueSample> parameterValueSamples);

        /// <summary>
        /// Gets a reference to the value buffers.
        /// </summary>
        protected Dictionary<ToolParameterName, List<ParameterValueSample>> ValueBuffers
        {
            get { return _valueBuffers; }
        }

        /// <summary>
        /// Gets a list to the events.
        /// </summary>
        protected List<EventInstance> Events
        {
            get { return _events; }
        }

        /// <summary>
        /// Stores a sample for a particular parameter.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="sample">The sample to store.</param>
        public void StoreValue(ToolParameterName name, ParameterValueSample sample)
        {
            if (!IsDataLogStarted)
            {
                return;
            }

            _lastUpdateTime = sample.Time;

            try
            {
                List<ParameterValueSample> buffer = _valueBuffers[name];

                // Do not insert consecutive invalid samples
                if (buffer.Count > 0 && buffer[buffer.Count - 1].Value == double.NaN)
                {
                    return;
                }

                buffer.Add(sample);
                SampleAdded(buffer);
            }
            catch (Exception ex)
            {
                NotifyStorageFailure(ex);
            }                                
        }

        /// <summary>
        /// Gets the timestamp of the oldest sample that has been stored.
        /// </summary>
        protected DateTime OldestSampleTime
        {
            get
            {
                long oldestTime = DateTime.MaxValue.Ticks;

                foreach (List<ParameterValueSample> buffer in _valueBuffers.Values)
                {
                    if (buffer.Count > 0)
                    {
                        oldestTime = Math.Min(buffer[0].Time.Ticks, oldestTime);
                    }
                }

                return new DateTime(oldestTime);
            }
        }

        /// <summary>
        /// Log an event to the buffer.
        /// </summary>
        /// <param name="eventInstance">Event to log.</param>
        public void LogEvent(EventInstance eventInstance)
        {
            if (!IsDataLogStarted)
            {
                return;
            }

            _events.Add(eventInstance);
        }

        /// <summary>
        /// Notify the owner that some failure has occured.
        /// </summary>
        /// <param name="failure">Details of the failure.</param>
        protected void NotifyStorageFailure(Exception failure)
        {
            HasStorageFailure = true;
            IsDataLogStarted = false;
            Trace.WriteLine(failure.ToString(), "DataLogBuffer");
            if (_onStorageFailure != null)
            {
                _onStorageFailure(failure);
            }
        }

        /// <summary>
        /// Inserts a break in the linearity of the data. Renders a break in sample lines.
        /// </summary>
        /// <param name="breakTimeStamp"></param>
        private void InsertBreakInData(DateTime breakTimeStamp)
        {
            // Verify if the logger has at least a sample of data
            bool hasSomeDataInBuffer = false;
            foreach (List<ParameterValueSample> valueBuffer in ValueBuffers.Values)
            {
                if (valueBuffer.Count > 0)
                {
                    hasSomeDataInBuffer = true;
                    break;
                }
            }

            if (!hasSomeDataInBuffer)
            {
                return;
            }

            // Iterate through all parameters and insert an invalid sample
            foreach (ToolParameterName name in ValueBuffers.Keys)
            {
                StoreValue(name, new ParameterValueSample(breakTimeStamp, double.NaN));
            }
        }

        #endregion
    }
}
