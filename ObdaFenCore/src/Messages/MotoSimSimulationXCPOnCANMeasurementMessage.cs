/*
 * Lets an XCP-on-CAN stim measurement message take part in MotoSim simulation on the XCPOnCAN port
 * by wrapping it. Nearly every member forwards to the reference: the value and byte-frame
 * sequences, pointer moves, count, progress, identifier and default are read from or sent to it.
 * The wrapper itself only mirrors the clamped interval into the base class and switches itself off
 * when the reference raises DownloadFailed. The X/Y pair overload of GetValue derives its result
 * from the list overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ObdaFen.Core.XCP;

namespace ObdaFen.Core.Messages
{
    [Serializable]
    public class MotoSimSimulationXCPOnCANMeasurementMessage : MotoSimSimulationMessage, ISerializable
    {
        /// <summary>
        /// Single source of the message data; it is set in the constructor and not reassigned in
        /// this class.
        /// </summary>
        private XCPOnCANStimMeasurementMessage mReference;

        public XCPMessage Reference
        {
            get { return mReference; }
        }

        public override MotoSimMessagePort Port
        {
            get
            {
                return MotoSimMessagePort.XCPOnCAN;
            }
        }

        public override int Count
        {
            get
            {
                return mReference.Count;
            }
        }

        public override int Identifier
        {
            get
            {
                return mReference.Identifier;
            }
            // Ignores assignments; the reference decides the identifier and the getter returns it.
            set
            {
                //Do nothing, this has already been calculated in the reference.
            }
        }

        public override double Progress
        {
            get
            {
                return mReference.Progress;
            }
        }

        public override int Interval
        {
            get
            {
                return mReference.Interval;
            }
            set
            {
                // For example, a value smaller than MINIMUM_INTERVAL_MS is raised to that minimum.
                // The base field is then copied from the reference so that both sides agree.
                mReference.Interval = Math.Max(MINIMUM_INTERVAL_MS, value);
                base.Interval = mReference.Interval;
            }
        }

        public override double Default
        {
            get
            {
                return mReference.Default;
            }
            set
            {
                // Stores into the base field only; reads of Default come from the reference, which
                // ChangeDefault then tells to take its current value as default.
                mDefault = value;
                ChangeDefault();
            }
        }

        /// <summary>
        /// Gets the default message as an array of bytes.
        /// </summary>
        public byte[] DefaultMessage
        {
            get { return mReference.DefaultMessage; }
        }

        public MotoSimSimulationXCPOnCANMeasurementMessage(XCPOnCANStimMeasurementMessage reference)
            :base(reference.Identifier, reference.Name, reference.Interval, null)
        {
            mReference = reference;
            if (mReference == null)
            {
                throw new ArgumentNullException("XCP message reference must not be null!");
            }
            //Handle if the download failed
            mReference.DownloadFailed += OnReferenceDownloadFailed;
        }

        /// <summary>
        /// The handler only clears IsEnabled; args is ignored.
        /// </summary>
        private void OnReferenceDownloadFailed(XCPCommandErrorEventArgs args)
        {
            IsEnabled = false;
        }

        public override double GetCurrentValueOrDefault()
        {
            return mReference.GetCurrentValueOrDefault();
        }

        public override double GetNextValueOrDefault()
        {
            return mReference.GetNextValueOrDefault();
        }

        /// <summary>
        /// Not overrides of the base class; these hand back the reference's byte frames instead of
        /// doubles.
        /// </summary>
        public byte[] GetNextMessageOrDefault()
        {
            return mReference.GetNextMessageOrDefault();
        }

        public byte[] GetCurrentMessageOrDefault()
        {
            return mReference.GetCurrentMessageOrDefault();
        }

        public override void Restart()
        {
            mReference.Restart();
        }

        public override void Reverse()
        {
            mReference.Reverse();
        }

        public override void Clear()
        {
            mReference.Clear();
        }

        public override void ChangeValues(IEnumerable<double> values)
        {
            mReference.ChangeValues(values);
        }

        public override void ChangeDefault()
        {
            // Does not forward mDefault; the reference derives its default from its current value.
            mReference.SetDefaultToCurrent();
        }

        public override bool GetValue(out List<KeyValuePair<double, double>> value)
        {
            List<double> data;
            // Relies on the list overload; a false result leaves value null and returns false.
            if (GetValue(out data))
            {
                //Generate a valid timeStamp. Needed, if we use TC10-TC12 curves because these
                //require X axis values besides the overall simulation
                value = new List<KeyValuePair<double, double>>(Math.Max(Count, 1));
                // Uses each sample's position as its X value, e.g. data [2.0, 4.0, 6.0] yields (0,
                // 2.0), (1, 4.0), (2, 6.0). The bound is the reference's Count, so data must be at
                // least that long. The capacity is never below 1.
                for (int i = 0; i < Count; i++)
                {
                    value.Add(new KeyValuePair<double, double>(i, data[i]));
                }
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        public override bool GetValue(out List<double> value)
        {
            return mReference.GetValue(out value);
        }
    }
}
