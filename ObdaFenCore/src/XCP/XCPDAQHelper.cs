/*
 * Holds two small serializable value types for XCP data acquisition settings. BitOperation carries
 * optional left and right shift counts and a sign-extend flag, and HasProperties tells whether any
 * of them is set. MaxRefresh pairs a scaling unit code with a rate and sorts the code into time,
 * angle, combustion or event domains. Its converters chain from milliseconds to seconds to hertz,
 * and each step returns false when the one before fails or yields zero. Both types write and read
 * their fields under fixed key names, so the serialization constructor and GetObjectData must keep
 * the same keys.
 */
using System;
using System.Runtime.Serialization;

using ObdaFen.Core.DeviceFiles;
using ObdaFen.Core.XCP.CAN;

namespace ObdaFen.Core.XCP
{
    [Serializable]
    public struct BitOperation : ISerializable
    {
        /// <summary>
        /// Null means no shift is configured; a set value, even 0, still makes HasProperties true.
        /// </summary>
        private Nullable<int> mLeftShift;
        private Nullable<int> mRightShift;
        private Boolean mSignExtend;

        public Nullable<int> LeftShift
        {
            get { return mLeftShift; }
            set { mLeftShift = value; }
        }

        public Nullable<int> RightShift
        {
            get { return mRightShift; }
            set { mRightShift = value; }
        }

        public Boolean SignExtend
        {
            get { return mSignExtend; }
            set { mSignExtend = value; }
        }

        public Boolean HasProperties
        {
            get { return (mLeftShift != null) || (mRightShift != null) || SignExtend; }
        }

        #region (De-)Serialization

        /// <summary>
        /// Reads back the keys GetObjectData writes; a missing key makes SerializationInfo throw.
        /// </summary>
        public BitOperation(SerializationInfo info, StreamingContext context)
        {
            mLeftShift = (Nullable<int>)info.GetValue("LeftShift", typeof(Nullable<int>));
            mRightShift = (Nullable<int>)info.GetValue("RightShift", typeof(Nullable<int>));
            mSignExtend = (Boolean)info.GetBoolean("SignExtend");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Nullable shifts are stored boxed, so a null shift round-trips as null.
            info.AddValue("LeftShift", LeftShift);
            info.AddValue("RightShift", RightShift);
            info.AddValue("SignExtend", SignExtend);
        }

        #endregion
    }

    [Serializable]
    public struct MaxRefresh : ISerializable
    {
        /// <summary>
        /// Codes 0 to 10 (and any negative code) count as time units, 100 to 102 as angle units,
        /// 103 as combustion and 998 as event; other codes fall in no domain.
        /// </summary>
        private Int16 mScalingUnit;
        private Int32 mRate;

        public Int16 ScalingUnit
        {
            get { return mScalingUnit; }
        }

        public Int32 Rate
        {
            get { return mRate; }
        }

        public Boolean IsInTimeDomain
        {
            get { return mScalingUnit <= 10; }
        }

        public Boolean IsInAngleDomain
        {
            get { return (mScalingUnit >= 100) && (mScalingUnit <= 102); }
        }

        public Boolean IsInCombustionDomain
        {
            get { return mScalingUnit == 103; }
        }

        public Boolean IsInEventDomain
        {
            get { return mScalingUnit == 998; }
        }

        /// <summary>
        /// The unit of Rate depends on the scaling code; both fields are set only here or by
        /// deserialization, since the properties have no setters.
        /// </summary>
        public MaxRefresh(Int16 scalingunit, Int32 rate)
        {
            mScalingUnit = scalingunit;
            mRate = rate;
        }

        #region Conversions from Domain-Value to base value

        /// <summary>
        /// Converts to milliseconds only for codes 0 to 10 and returns false otherwise, leaving
        /// refreshRate as passed.
        /// </summary>
        public Boolean GetMaxMillisecondRefreshRate(ref Int32 refreshRate)
        {
            if (IsInTimeDomain)
            {
                switch (ScalingUnit)
                {
                    case 0: // 1 s
                        refreshRate = Rate * 1000;
                        return true;
                    case 1: // 10 s
                        refreshRate = Rate * 10 * 1000;
                        return true;
                    case 2: // 100 s
                        refreshRate = Rate * 100 * 1000;
                        return true;
                    case 3: // 1 ms
                        refreshRate = Rate;
                        return true;
                    case 4: // 100 µs
                        // Integer division truncates: Rate 25 at the 100 µs code gives 2 ms, and
                        // Rate 5 gives 0.
                        refreshRate = Rate / 10;
                        return true;
                    case 5: // 10 µs
                        refreshRate = Rate / 100;
                        return true;
                    case 6: // 1 µs
                        refreshRate = 1000;
                        return true;
                    case 7: // 100 ns
                        refreshRate = 10000;
                        return true;
                    case 8: // 1 min
                        refreshRate = 60000;
                        return true;
                    case 9: // 1 h
                        refreshRate = 3600000;
                        return true;
                    case 10: // 1 d
                        refreshRate = 86400000;
                        return true;
                }
            }
            return false;
        }

        public Boolean GetMaxSecondRefreshRate(ref Double refreshRate)
        {
            Int32 resultInMilliseconds = 0;
            // A zero millisecond result is rejected, so Rate 5 at the 100 µs code gives false
            // rather than 0 s.
            if (GetMaxMillisecondRefreshRate(ref resultInMilliseconds) && (resultInMilliseconds > 0))
            {
                refreshRate = (double)resultInMilliseconds / 1000.0;
                return true;
            }
            return false;
        }

        public Boolean GetMaxHzRefreshRate(ref Double hz)
        {
            Double period = 0.0;
            // Example: Rate 10 at code 3 is 10 ms, which is 0.01 s, so hz becomes 100.
            if (GetMaxSecondRefreshRate(ref period) && (period > 0.0))
            {
                hz = 1.0 / period;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only codes 100 to 102 convert; combustion and event codes return false and leave angle
        /// as passed.
        /// </summary>
        public Boolean GetMaxAngularDegreesRefreshRate(ref Double angle)
        {
            if (IsInAngleDomain)
            {
                switch (ScalingUnit)
                {
                    case 100: // 1 Degree
                        angle = (double)Rate;
                        return true;
                    case 101: // 360 Degrees
                        angle = 360.0;
                        return true;
                    case 102: // 720 Degrees
                        angle = 720.0;
                        return true;
                }
            }
            return false;
        }

        #endregion

        #region (De-)Serialization

        public MaxRefresh(SerializationInfo info, StreamingContext context)
        {
            mScalingUnit = info.GetInt16("ScalingUnit");
            mRate = info.GetInt32("Rate");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ScalingUnit", ScalingUnit);
            info.AddValue("Rate", Rate);
        }

        #endregion
    }
}
