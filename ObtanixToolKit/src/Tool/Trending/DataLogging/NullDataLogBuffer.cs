/*
 * Implements a DataLogBuffer that accepts samples and iteration requests but keeps and yields
 * nothing, so callers can hold a buffer without a real store. One shared instance is created on
 * first use of Singleton and hands the base class a storage-failure callback that does nothing.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    /// <summary>
    /// Does nothing, but looks like it does
    /// </summary>
    class NullDataLogBuffer : DataLogBuffer
    {
        /// <summary>
        /// The private constructor makes this getter the only way to obtain an instance; later
        /// reads return the same object.
        /// </summary>
        public static NullDataLogBuffer Singleton
        {
            get
            {
                if( _singleton == null )
                {
                    _singleton = new NullDataLogBuffer();
                }
                return _singleton;
            }
        }

        protected override void SampleAdded( List<ParameterValueSample> parameterValueSamples )
        {
        }

        public override void IterateEvents( DateTime startTime, TimeSpan duration, Action<EventInstance> action )
        {
        }

        /// <summary>
        /// Both IterateSamples overloads and IterateEvents return without calling action, so any
        /// time range looks empty.
        /// </summary>
        public override void IterateSamples( DateTime startTime, TimeSpan duration, ParameterValueSampleDelegate action )
        {
        }

        public override void IterateSamples( DataAccess.ToolParameterName name, DateTime startTime, TimeSpan duration, Action<ParameterValueSample> action )
        {
        }

        private static void OnStorageFailure( Exception e )
        {
        }

        private NullDataLogBuffer()
            : base( OnStorageFailure )
        {
        }

        private static NullDataLogBuffer _singleton = null;
    }
}
