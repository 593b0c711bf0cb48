/*
 * Keeps a time-stamped series of double values for one logged signal, stored as (time, value)
 * pairs in mValues, and exposes them for data binding through the IMotoSimControlBindable getters
 * and PropertyChanged. Values reach the series in two ways: directly through the AddValue
 * overloads, or through the HoldBuffer. BufferValue collects samples into the buffer, and the
 * buffer-writing methods later append it to mValues under a lock on the instance. Size sets the
 * buffer capacity and switches the value description between Scalar and Vector1D. Equality,
 * hashing and display go by FullName, ordering goes by Identifier, and state round-trips through
 * ISerializable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using ObdaFen.Core.Helpers.Extentions;
using ObdaFen.Core.CAN;
using ObdaFen.Core.Collections;
using ObdaFen.Core.Interfaces;
using System.Windows.Media.Media3D;

namespace ObdaFen.Core.Messages
{
	[Serializable]
    public abstract class MotoSimLogMessage : IMotoSimControlBindable, INotifyPropertyChanged, 
		IComparable<MotoSimLogMessage>, ISerializable
    {
        /// <summary>
        /// Lower bound for Interval; keeping mInterval at least 1 keeps the 1000.0 / mInterval
        /// division in GetSampleTime finite.
        /// </summary>
        public const int MINIMUM_INTERVAL = 1;

        #region Frequency
        /// <inheritdoc/>
        public virtual Int32 Interval
        {
            get { return mInterval; }
            // Values below MINIMUM_INTERVAL are clamped, so setting 0 or -5 stores 1; the
            // notification fires even when the stored value is unchanged.
            set { mInterval = Math.Max(value, MINIMUM_INTERVAL); UpdateProperty("Interval"); }
        }
        #endregion

        public const int MINIMUM_SIZE = 1;
        private const double NAN = Double.NaN;

		#region PropertyAccessors
        public abstract MotoSimMessagePort Port { get; }

        /// <summary>
        /// Name has no setter; it is fixed by the constructors and feeds FullName, which drives
        /// Equals, GetHashCode and ToString.
        /// </summary>
        private String mName;
		public String Name { get { return mName; } }

        private Int32 mIdentifier;
        /// <inheritdoc/>
        public virtual Int32 Identifier
        {
            get { return this.mIdentifier; }
            set { this.mIdentifier = value; this.UpdateProperty("Identifier"); }
        }

        private Int32 mInterval;

        /// <summary>
        /// The logged series as (time, value) pairs with the time stored as a double; insertion
        /// order is kept, and Current and the scalar GetValue read the last entry.
        /// </summary>
        private List<KeyValuePair<double, double>> mValues;

        private Boolean mIsEnabled;
        public virtual Boolean IsEnabled { get { return mIsEnabled; } set { this.mIsEnabled = value; this.UpdateProperty("IsEnabled"); } }

        public Boolean HasValues { get { return mValues.Count > 0; } }

        public virtual Boolean ViewOnly { get { return this.mViewOnly; } set { this.mViewOnly = value; this.UpdateProperty("ViewOnly"); } }
        private Boolean mViewOnly;

        #region UI stuff
        public Int32 Count { get { return this.mValues.Count; } }

		/// <summary>
		/// Returns the most recent value, if any
		/// </summary>
		public double Current { get { return HasValues ? mValues.Last().Value : MotoSimLogMessage.NAN; } }

        public Boolean IsVector1D { get { return mValueDescription == ValueDescription.Vector1D; } }

		public virtual int Size
		{
			get { return this.mSize; }
			set
			{
				// Sizes below MINIMUM_SIZE become 1. The buffer is replaced by a new empty one, so
				// anything buffered but not yet appended is dropped.
				this.mSize = Math.Max(value, MINIMUM_SIZE);
				lock (this.mBuffer)
				{
                    this.mBuffer = new HoldBuffer<KeyValuePair<Double, Double>>(this.mSize);
				}
				// PropertyChanged for Size is raised before mValueDescription is updated, so a
				// handler reading IsVector1D or ValueDescription at this point still sees the
				// previous mode.
				this.UpdateProperty("Size");
                // Any size above 1 marks the message as a one-dimensional vector; e.g. Size 8
                // gives Vector1D, Size 1 gives Scalar.
                mValueDescription = (mSize > 1) ? ValueDescription.Vector1D : ValueDescription.Scalar;
			}
		} private int mSize;

        private HoldBuffer<KeyValuePair<Double, Double>> mBuffer;

        private ValueDescription mValueDescription = ValueDescription.Scalar;

		public MotoSimLogMessageMode Mode { get { return mMode; } set { this.mMode = value; this.UpdateProperty("Mode"); } }
        private MotoSimLogMessageMode mMode = MotoSimLogMessageMode.Log;
		#endregion
        #endregion

        #region Construction
        /// <summary>
        /// Defaults: enabled, not view-only, Interval 1000, Size 1 with a one-slot buffer, and a
        /// list pre-sized for 1000 entries.
        /// </summary>
        public MotoSimLogMessage(Int32 identifier, String name)
        {
            this.mName = name;
            this.mIdentifier = identifier;
            this.mValues = new List<KeyValuePair<Double, Double>>(1000);
            this.mInterval = 1000;
            this.mIsEnabled = true;
            this.mViewOnly = false;
            this.mSize = 1;
            this.mBuffer = new HoldBuffer<KeyValuePair<Double, Double>>(this.mSize);
        }

		/// <summary>
		/// Chains to the normal constructor for defaults and then overwrites them from the stream;
		/// Interval is not serialized, so it stays 1000 after deserialization. Size is written to
		/// the field directly, bypassing the setter and its notification, and the buffer is rebuilt
		/// empty because buffered contents are not stored.
		/// </summary>
		public MotoSimLogMessage(SerializationInfo info, StreamingContext context) : this(-1, "")
		{
			this.mName = info.GetString("Name");
			this.mIdentifier = info.GetInt32("Identifier");
			this.mValues = (List<KeyValuePair<Double, Double>>) info.GetValue("Values", typeof(List<KeyValuePair<Double, Double>>));
            this.mValueDescription = (ValueDescription)info.GetValue("ValueDescription", typeof(ValueDescription));
            this.mIsEnabled = info.GetBoolean("IsEnabled");
            this.mViewOnly = info.GetBoolean("ViewOnly");
			this.mMode = (MotoSimLogMessageMode)info.GetValue("Mode", typeof(MotoSimLogMessageMode));
			this.mSize = Math.Max(info.GetInt32("Size"), MINIMUM_SIZE);
			this.mBuffer = new HoldBuffer<KeyValuePair<Double, Double>>(this.Size);
		}
        #endregion

        #region Adding values
        /// <summary>
		/// Shortcut for easy binding to the ECU backend
		/// </summary>
		public void AddValue(long time, double value)
		{
			// Disabled messages drop the sample silently. No PropertyChanged is raised here, so
			// bound Count and Current only refresh when UpdateLogProperties or UpdateAllProperties
			// is called.
			if (IsEnabled)
			{
				// In view-only mode the last entry is replaced instead of appended to, so a list
				// that held one entry keeps exactly one.
				if (ViewOnly && HasValues)
				{
					mValues.RemoveAt(Count - 1);
				}
                mValues.Add(new KeyValuePair<Double, Double>(time, value));
			}
		}

		/// <summary>
		/// Shortcut for easy binding. Forces an int index to be represented as a double.
		/// </summary>
		public void AddValue(int index, double value)
		{
			AddValue((long) index, value);
		}

		/// <summary>
		/// Shortcut for easy binding of a time/value pair.
		/// </summary>
		public void AddValue(KeyValuePair<long, Double> value)
		{
			AddValue(value.Key, value.Value);
		}

		/// <summary>
		/// Repeats a value
		/// </summary>
		public void RepeatValue(long time, double value, int repeat)
		{
			// A repeat of zero or less adds nothing; each pass goes through AddValue, so the
			// enabled and view-only rules apply to every copy.
			for (int i = 0; i < repeat; i++)
			{
				AddValue(time, value);
			}
		}

		/// <summary>
		/// Buffers a value
		/// </summary>
		public void BufferValue(long time, double value)
		{
			// Locks the instance, the same object the buffer-writing methods lock; the lock is
			// reentrant, so BufferValueAndWriteOnFull can call this while already holding it.
			lock (this)
			{
                mBuffer.WriteBuffer(new KeyValuePair<Double, Double>(time, value));
			}
		}

		/// <summary>
		/// Returns whether or not the buffer had to be completely written out
		/// </summary>
		public Boolean BufferValueAndWriteOnFull(long time, double value)
		{
			lock (this)
			{
				BufferValue(time, value);
				// When the buffer reports full, its contents are appended to mValues through the
				// ref parameter and flushed in the same locked step, and true tells the caller
				// that happened.
				if (mBuffer.BufferFull)
				{
					mBuffer.AppendBufferAndFlush(ref mValues);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Writes the buffer to the end of the list of values a specific number of times, then flushes it
		/// </summary>
		public void RepeatWriteAndFlushBuffer(int repeat = 1)
		{
			lock (this)
			{
				// The loop runs repeat - 1 times and the final append-and-flush runs once
				// regardless, so repeat 3 gives two AppendBuffer calls then one
				// AppendBufferAndFlush, and repeat 0 or less still performs the final call.
				for (int i = 0; i < repeat - 1; i++)
				{
                    mBuffer.AppendBuffer(ref mValues);
				}
                mBuffer.AppendBufferAndFlush(ref mValues);
			}
		}

		/// <summary>
		/// Repeat to write the entire buffer to the end of the list of values a specific number of times
		/// </summary>
		public void RepeatWriteBuffer(int repeat = 1)
		{
			lock (this)
			{
				// Unlike RepeatWriteAndFlushBuffer this leaves the buffer contents in place, and a
				// repeat of 0 or less appends nothing.
				for (int i = 0; i < repeat; i++)
				{
                    mBuffer.AppendBuffer(ref mValues);
				}
			}
		}

		/// <summary>
		/// Will force the buffer to be flushed
		/// </summary>
		public void FlushBuffer()
		{
			lock (this)
			{
                mBuffer.FlushBuffer();
			}
		}
		#endregion

		#region Misc
		public void Clear()
		{
            // Empties the series and then the buffer; no PropertyChanged is raised.
            mValues.Clear();
			FlushBuffer();
		}

		public void TrimEnd(Int32 count)
		{
            // Keeps the first count entries and drops the rest; nothing happens when count is at
            // least Count. A negative count passes the check and makes RemoveRange throw.
            if (this.Count > count)
            {
                mValues.RemoveRange(count, this.Count - count);
                this.UpdateAllProperties();
            }
		}

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // Two log messages are equal when their FullName strings match, regardless of
            // Identifier or values; GetHashCode uses the same string so hashed collections stay
            // consistent.
            if (obj is MotoSimLogMessage)
                return (obj as MotoSimLogMessage).FullName.Equals(this.FullName);
            else return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this.FullName.GetHashCode();
        }

        public override String ToString()
        {
            return this.FullName;
        }

        /// <inheritdoc/>
        public ControlBindingDirection Direction { get { return ControlBindingDirection.OneWay; } }

        /// <summary>
        /// Prefixes the name, so a message named Rpm gets the FullName MotoLog.Rpm.
        /// </summary>
        public virtual String FullName { get { return String.Format("MotoLog.{0}", this.Name); } }
        /// <inheritdoc/>
        public String DisplayName { get { return Name; } }

        /// <inheritdoc/>
        public virtual Boolean GetSampleTime(out double hz)
        {
            // Rate from the interval: Interval 1000 gives 1.0 and Interval 20 gives 50.0; it
            // always reports success.
            hz = 1000.0/this.mInterval;
            return true;
        }

        /// <inheritdoc/>
        public virtual Boolean GetValue(ValueDescription type, out object value)
        {
            // value starts null and the result is value != null, so any type other than Scalar or
            // Vector2D returns false, and Scalar returns false when the series is empty.
            value = null;
            switch (type)
            {
                case ValueDescription.Scalar:      
                    Double val; 
                    if (GetValue(out val))
                    {
                        value = val;
                    }
                    break;
                // Hands out the live list rather than a copy, so later AddValue calls are visible
                // through it.
                case ValueDescription.Vector2D:     value = this.mValues; break;
            }

            return value != null;
        }

        /// <summary>
        /// 3D point value
        /// </summary>
        public virtual Boolean GetValue(out List<Point3D> value) { value = null; return false; }

        /// <summary>
        /// 2D plane value
        /// </summary>
        public virtual Boolean GetValue(out List<KeyValuePair<Double, Double>> value) { value = this.mValues; return true; }

        /// <summary>
        /// 1D line value
        /// </summary>
        public virtual Boolean GetValue(out List<Double> value) { value = null; return false; }

        /// <summary>
        /// Scalar string value
        /// </summary>
        public virtual Boolean GetValue(out String value) { value = null; return false; }

        /// <summary>
        /// Scalar string value
        /// </summary>
        public virtual Boolean GetValue(out KeyValuePair<Int32, String> value) { value = new KeyValuePair<Int32,string>(); return false; }

        /// <summary>
        /// Scalar double value
        /// </summary>
        public virtual bool GetValue(out Double value) 
        {
            // An empty series yields NaN and false, matching Current.
            if (HasValues)
            {
                value = mValues.Last().Value;
                return true;
            }
            else
            {
                value = NAN;
                return false;
            }
        }

        /// <summary>
        /// Copies the N most recent values into a supplied array, N being the length of the array,
        /// IF AND ONLY IF the data set holds at least N values
        /// </summary>
        /// <returns>True is N values are copied into array, false otherwise</returns>
        public bool CopyNRecentValues(ref double[] values)
        {
            int count = mValues.Count;

            // Copies only when the array is non-null and no longer than the series; otherwise the
            // array is left untouched and false is returned.
            if (values != null && (values.Length <= count))
            {
                // Right index of destination array (2D graph)
                int index = values.Length - 1;

                // Left index of data to be copied: count - (size of destination array)
                int leftDataIndex = Math.Max(0, count - values.Length);

                // Walks from the newest entry backwards, filling the array from its end, so the
                // oldest copied value lands at index 0. Example: 5 values v0..v4 and an array of
                // length 3 give leftDataIndex 2, and the array becomes v2, v3, v4. An empty array
                // copies nothing and returns true.
                for (int pastIndex = count - 1; pastIndex >= leftDataIndex; pastIndex--)
                {
                    values[index--] = mValues[pastIndex].Value;
                }

                return true;
            }

            return false;
        }

        /// <inheritdoc/>
        public void SetValue(ValueDescription type, object value)
        {
        }

        public void SetValue(object value)
        {
        }

        public virtual Boolean Supports(ValueDescription type)
        {
            // Tests bit flags, so a combined ValueDescription matches if any of the Scalar,
            // Vector2D or Vector1D bits is set.
            return (((type & ValueDescription.Scalar) != 0) || ((type & ValueDescription.Vector2D) != 0) || ((type & ValueDescription.Vector1D) != 0));
        }

        /// <inheritdoc/>
        public virtual ValueDescription ValueDescription { get { return mValueDescription; } set { /* We don't need to set anything... */ } }
        #endregion

        #region Events
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        public void UpdateProperty(String property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        /// <inheritdoc/>
        public void UpdateAllProperties()
        {
            // Refreshes Count, Interval, Mode and Current; Size, IsEnabled and ViewOnly are not
            // included.
            UpdateProperty("Count");
            UpdateProperty("Interval");
            UpdateProperty("Mode");
            UpdateProperty("Current");
        }

        /// <inheritdoc/>
        public void UpdateLogProperties()
        {
            // Only the two properties that change when samples are added or removed.
            UpdateProperty("Count");
            UpdateProperty("Current");
        }
        #endregion

        #region IComparable
        public int CompareTo(MotoSimLogMessage other)
        {
            // Orders by Identifier only, so two messages that compare as 0 can still be unequal
            // under Equals; a null other sorts before this instance.
            if (other != null)
                return this.mIdentifier.CompareTo(other.Identifier);
            else return 1;
        }
        #endregion

		#region Serialization
		#region ISerializable
		/// <summary>
		/// These keys must match those read in the deserialization constructor; Interval and the
		/// buffer contents are not written.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", this.Name);
			info.AddValue("Identifier", this.Identifier);
			info.AddValue("Values", this.mValues);
            info.AddValue("ValueDescription", this.ValueDescription);
            info.AddValue("IsEnabled", this.IsEnabled);
            info.AddValue("ViewOnly", this.ViewOnly);
			info.AddValue("Mode", this.Mode);
			info.AddValue("Size", this.Size);
		}
		#endregion
		#endregion
    }
}
