/*
 * Abstract base for a simulated message: a named, numbered list of double values played out at a
 * fixed millisecond interval. It holds the shared state and raises events when the identifier or
 * interval changes. Subclasses supply the playback behaviour: current and next value, restart,
 * reverse, clear and reacting to new values or a new default. Values are exposed through the
 * control-binding members as a scalar, the raw list or index/value pairs. Equality, hashing and
 * ordering depend only on the name. Persistence uses ISerializable with named entries, and the
 * deserializing constructor reads back each entry GetObjectData writes.
 */
using ObdaFen.Common;
using ObdaFen.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;

namespace ObdaFen.Core.Messages
{
    [Serializable]
    public abstract class MotoSimSimulationMessage : Interfaces.IMotoSimControlBindable, System.Runtime.Serialization.ISerializable, IComparable<MotoSimSimulationMessage>, IDisposable, INotifyPropertyChanged
    {
        #region delegates/events

        /// <summary>
        /// Raised by the Identifier setter with the old and new identifier.
        /// </summary>
        public event MotoSimMessageIntervalChangedHandler IntervalChanged;

        public event MotoSimMessageIdentifierChangedHandler IdentifierChanged;

        #endregion delegates/events

        #region fields

        /// <summary>
        /// Only the Interval setter enforces this lower bound; the constructors store whatever
        /// interval they receive.
        /// </summary>
        public const int MINIMUM_INTERVAL_MS = 1;

        private bool mIsEnabled = true;

        /// <summary>
        /// identifier of the message (required for CAN's message ID)
        /// </summary>
        private int mIdentifier = -1;

        /// <summary>
        /// name of the message to interpret it uniquely
        /// </summary>
        private string mName = "";

        /// <summary>
        /// interval in ms the values are sent
        /// </summary>
        private int mInterval = 1000;

        /// <summary>
        /// list of double values to be sent in the given interval
        /// </summary>
        protected List<double> mValues = new List<double>();

        /// <summary>
        /// index value how far messages has been sent
        /// </summary>
        protected int mValuePointer = 0;

        /// <summary>
        /// default value sent, when no other value is given
        /// </summary>
        protected double mDefault = 0.0;

        /// <summary>
        /// Narrowed by the ValueDescription setter to exactly Scalar or Enumeration.
        /// </summary>
        private ValueDescription mValueDescription = ValueDescription.Scalar;

        /// <summary>
        /// Handed out through SyncRoot for callers to lock on; nothing in this class locks it.
        /// </summary>
        private object mSyncRoot = new object();

        /// <summary>
        /// Restart is also what remains after deserializing data saved without a mode.
        /// </summary>
        protected SimulationMode mSimulationMode = SimulationMode.Restart;

        #endregion fields

        #region constructor

        /// <summary>
        /// Values are added one by one to a new list, so the caller's collection is not kept. A
        /// null sequence leaves the list empty. An interval of 0 is stored unclamped, and
        /// GetSampleTime would then report positive infinity.
        /// </summary>
        public MotoSimSimulationMessage(int identifier, string name, int interval = 1000, IEnumerable<double> values = null) : base()
        {
            mIdentifier = identifier;
            mName = name;
            mInterval = interval;
            if (values != null)
            {
                foreach (double value in values)
                {
                    mValues.Add(value);
                }
            }
        }

        /// <summary>
        /// Chains to the main constructor for identifier and name, then overwrites the other fields
        /// from the stored entries.
        /// </summary>
        public MotoSimSimulationMessage(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
            this(info.GetInt32("Identifier"), info.GetString("Name"), 1000, null)
        {
            mInterval = info.GetInt32("Interval");
            mDefault = info.GetDouble("Default");
            mIsEnabled = info.GetBoolean("IsEnabled");
            // Replaces the list created by the field initializer with the deserialized instance.
            mValues = (List<double>)info.GetValue("Values", typeof(List<double>));
            mValueDescription = (Interfaces.ValueDescription)info.GetValue("ValueDescription", typeof(Interfaces.ValueDescription));
            try
            {
                // GetValue throws SerializationException when the entry is absent, which the catch
                // below absorbs.
                mSimulationMode = (SimulationMode)info.GetValue("SimulationMode", typeof(SimulationMode));
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                // Saved without a mode: it stays Restart.
            }
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Two messages are equal when their names are equal; any other object falls back to object
        /// equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MotoSimSimulationMessage)
            {
                return (obj as MotoSimSimulationMessage).Name.Equals(Name);
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Hashes the name only, consistent with Equals; a null name hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return mName == null ? 0 : mName.GetHashCode();
        }

        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// Copies all values right-aligned into the array, and only when the array holds at least
        /// Count items. Because of that check, the loop's lower bound always works out to 0. With
        /// values [a,b,c] and an array of length 5, slots 2..4 get a,b,c and slots 0..1 keep their
        /// contents. The method returns false and writes nothing when the array is null or too
        /// short.
        /// </summary>
        public bool CopyNRecentValues(ref double[] values)
        {
            if (values != null && values.Length >= Count)
            {
                int destinationIndex = values.Length - 1;
                for (int sourceIndex = Count - 1; sourceIndex >= Math.Max(Count - values.Length, 0); sourceIndex--)
                {
                    values[destinationIndex--] = mValues[sourceIndex];
                }
                return true;
            }
            return false;
        }

        #endregion methods

        #region properties

        public abstract MotoSimMessagePort Port
        {
            get;
        }

        /// <summary>
        /// identifier of the message (required for CAN's message ID)
        /// </summary>
        public virtual int Identifier
        {
            get
            {
                return mIdentifier;
            }
            set
            {
                // Both events fire on every assignment, even when the value does not change.
                int old = mIdentifier;
                mIdentifier = value;
                if (IdentifierChanged != null)
                {
                    IdentifierChanged(this, new MotoSimIdentifierChangedEventArgs(old, mIdentifier));
                }
            }
        }

        /// <summary>
        /// interval in ms the values are sent
        /// </summary>
        public virtual int Interval
        {
            get
            {
                return mInterval;
            }
            set
            {
                int old = mInterval;
                // A value below the minimum is raised to it: assigning -5 stores 1, and the event
                // reports 1 as the new interval.
                mInterval = Math.Max(MINIMUM_INTERVAL_MS, value);
                if (IntervalChanged != null)
                {
                    IntervalChanged(this, new MotoSimIntervalChangedEventArgs(old, mInterval));
                }
            }
        }

        /// <summary>
        /// default value sent, when no other value is given
        /// </summary>
        public virtual double Default
        {
            get
            {
                return mDefault;
            }
            set
            {
                mDefault = value;
                // Subclasses react to a new default through this hook after the field is set.
                ChangeDefault();
            }
        }

        public double Current
        {
            get
            {
                // Delegates to the subclass, so reading Current does not itself advance playback.
                return GetCurrentValueOrDefault();
            }
        }

        public virtual int Count
        {
            get
            {
                return mValues.Count;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return mIsEnabled;
            }
            set
            {
                mIsEnabled = value;
            }
        }

        /// <summary>
        /// name of the message to interpret it uniquely
        /// </summary>
        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
            }
        }

        public virtual double Progress
        {
            get
            {
                // Fraction of the list already played. A pointer of 5 over 20 values gives 0.25.
                // The Max keeps an empty list from dividing by zero, giving pointer/1.
                return mValuePointer / Math.Max(1.0, (double)Count);
            }
        }

        public object SyncRoot
        {
            get
            {
                return mSyncRoot;
            }
        }

        public SimulationMode SimulationMode
        {
            get
            {
                return mSimulationMode;
            }
            set
            {
                mSimulationMode = value;
            }
        }

        public abstract double GetCurrentValueOrDefault();

        public abstract double GetNextValueOrDefault();

        public abstract void Restart();

        public abstract void Reverse();

        public abstract void Clear();

        public abstract void ChangeValues(IEnumerable<double> values);

        public abstract void ChangeDefault();

        #endregion properties

        #region MotoSimControlBindable

        public ControlBindingDirection Direction
        {
            get
            {
                return Interfaces.ControlBindingDirection.TwoWay;
            }
        }

        public string DisplayName
        {
            get
            {
                return Name;
            }
        }

        public string FullName
        {
            get
            {
                // Also used by ToString, so a message named Speed prints as MotoSim.Speed.
                return string.Format("MotoSim.{0}", mName);
            }
        }

        public bool GetSampleTime(out double hz)
        {
            // Converts the millisecond interval to a rate: 1000 ms gives 1 Hz and 250 ms gives 4
            // Hz. A negative interval, possible only through the constructor, yields a negative
            // rate and false.
            hz = 1000.0 / (double)mInterval;
            return hz > 0;
        }

        public bool GetValue(ValueDescription type, out object value)
        {
            switch (type)
            {
                case ValueDescription.Scalar:
                    value = GetCurrentValueOrDefault();
                    return true;

                case ValueDescription.Vector1D:
                    // Hands out the internal list itself, so the caller sees later changes to it.
                    value = mValues;
                    return true;

                default:
                    break;
            }
            value = default(object);
            return false;
        }

        public bool GetValue(out List<Point3D> value)
        {
            value = null;
            return false;
        }

        public virtual bool GetValue(out List<KeyValuePair<double, double>> value)
        {
            // Keys are the list positions as doubles, so values [3.5, 4.0] become (0, 3.5) and (1,
            // 4.0). Capacity is at least 1 even for an empty list.
            value = new List<KeyValuePair<double, double>>(Math.Max(mValues.Count, 1));
            for (int i = 0; i < mValues.Count; i++)
            {
                value.Add(new KeyValuePair<double, double>((double)i, mValues[i]));
            }
            return true;
        }

        public virtual bool GetValue(out List<double> value)
        {
            // Like the Vector1D case, this returns the internal list rather than a copy.
            value = mValues;
            return true;
        }

        public bool GetValue(out string value)
        {
            value = null;
            return false;
        }

        public bool GetValue(out KeyValuePair<int, string> value)
        {
            value = default(KeyValuePair<int, string>);
            return false;
        }

        public bool GetValue(out double value)
        {
            value = GetCurrentValueOrDefault();
            return true;
        }

        public void SetValue(ValueDescription type, object value)
        {
        }

        public void SetValue(object value)
        {
            // Only sequences of doubles reach ChangeValues; any other object, or null, is ignored.
            if (value != null && value is IEnumerable<double>)
            {
                ChangeValues(value as IEnumerable<double>);
            }
        }

        public bool Supports(ValueDescription type)
        {
            // Any requested description that includes the Scalar or Enumeration flag counts as
            // supported.
            return ((type & ValueDescription.Scalar) != 0) || ((type & ValueDescription.Enumeration) != 0);
        }

        public ValueDescription ValueDescription
        {
            get
            {
                return mValueDescription;
            }
            set
            {
                // Scalar wins when both flags are set; a value with neither flag leaves the
                // current description unchanged.
                if ((value & ValueDescription.Scalar) != 0)
                {
                    mValueDescription = ValueDescription.Scalar;
                }
                else if ((value & ValueDescription.Enumeration) != 0)
                {
                    mValueDescription = ValueDescription.Enumeration;
                }
            }
        }

        #endregion MotoSimControlBindable

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Identifier", this.Identifier);
            info.AddValue("Interval", this.Interval);
            info.AddValue("Name", this.Name);
            info.AddValue("Default", this.Default);
            info.AddValue("IsEnabled", this.IsEnabled);
            // Entry names here must match those read by the deserializing constructor, or loading
            // fails or loses data.
            info.AddValue("Values", this.mValues);
            info.AddValue("ValueDescription", this.ValueDescription);
            info.AddValue("SimulationMode", this.SimulationMode);
        }

        public int CompareTo(MotoSimSimulationMessage other)
        {
            // Orders by name with string.CompareTo, consistent with Equals.
            return this.mName.CompareTo(other.Name);
        }

        public void Dispose()
        {
            // Disposing only clears the values through the subclass's Clear.
            Clear();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; none of this class's own setters call it.
        /// </summary>
        public void UpdateProperty(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
