/*
 * Wraps an XCP-on-CAN stim characteristic message so it can run as a MotoSim simulation message on
 * the XCPOnCAN port. Most members pass straight to the wrapped reference, so the values, encoded
 * byte messages, value pointer, count, progress, identifier and default are all held there. The
 * wrapper keeps little state of its own. The base interval is kept equal to the reference's
 * clamped interval, and the enabled flag is cleared when the reference reports a failed download.
 * The pair form of GetValue is built on top of the list form.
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
    public class MotoSimSimulationXCPOnCANCharacteristicMessage : MotoSimSimulationMessage, ISerializable
    {
        /// <summary>
        /// Holds all sequence state for this wrapper; it is assigned in the constructor and nowhere
        /// else in this class.
        /// </summary>
        private XCPOnCANStimCharacteristicMessage mReference;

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
            // Written values are dropped, so the identifier reported is always the one held by the
            // reference.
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
                // Clamps before storing, so a request below MINIMUM_INTERVAL_MS becomes
                // MINIMUM_INTERVAL_MS. The base copy is then set from the reference so both report
                // the same interval.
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
                // The value goes only into the base field, while the getter reads the reference's
                // Default; ChangeDefault then asks the reference to take a default from its own
                // current value.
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

        public MotoSimSimulationXCPOnCANCharacteristicMessage(XCPOnCANStimCharacteristicMessage reference)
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
        /// Clears IsEnabled when the reference raises DownloadFailed; the error details in args are
        /// not read.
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
        /// The byte forms are not base overrides; they return the reference's encoded frames rather
        /// than numeric values.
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
            // No value is passed here; the reference sets its default from its own current value.
            mReference.SetDefaultToCurrent();
        }

        public override bool GetValue(out List<KeyValuePair<double, double>> value)
        {
            List<double> data;
            // Builds on the list overload; if that returns false, value is set to null and false
            // is passed on.
            if (GetValue(out data))
            {
                //Generate a valid timeStamp. Needed, if we use TC10-TC12 curves because these
                //require X axis values besides the overall simulation
                value = new List<KeyValuePair<double, double>>(Math.Max(Count,1));
                // Pairs each sample with its index as the X value, so data [5.0, 7.5] gives (0,
                // 5.0) and (1, 7.5). The loop runs to the reference's Count, so data must hold at
                // least that many items. The capacity is at least 1 even when Count is 0.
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
