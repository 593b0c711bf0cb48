using System;

using Obtanix.DataAccess;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Buffers data in circular fashion.
    /// </summary>
    class CircularDataLogBuffer : DataLogBuffer
    {
        public CircularDataLogBuffer(Action<Exception> onStorageFailure)
            : base(onStorageFailure)
        {
        }

        /// <summary>
        /// This reports the oldest sample still held, so it moves forward as old samples are
        /// dropped.
        /// </summary>
        public override DateTime OriginalStartTime
        {
            get { return OldestSampleTime; }
        }

        protected override void SampleAdded(List<ParameterValueSample> parameterValueSamples)
        {
            // Circularly replace some data when the buffer we are adding to is full
            if (parameterValueSamples.Count == parameterValueSamples.Capacity)
            {
                // Once the list is full, the oldest sample at index 0 is dropped, so the list's
                // capacity acts as the window size. RemoveAt(0) shifts every remaining element
                // down by one.
                parameterValueSamples.RemoveAt(0);
            }
        }
    }
}
