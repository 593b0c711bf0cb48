/*
 * Caches name lookups of XCP variables in front of the active ASAP device's Measurements and
 * Characteristics tables, reached through the driver given at construction. Each Hit overload
 * checks the dictionary first and, on a miss, searches the device tables, storing any found object
 * through UpdateCache before returning it. UpdateCache caps growth at CacheSize by evicting one
 * existing key whenever a new name arrives at capacity. The capacity is the requested size raised
 * to at least MINIMUM_CACHE_SIZE.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using ObdaFen.Common;
using ObdaFen.Core.XCP.Interfaces;

namespace ObdaFen.Core.XCP
{
    public class XCPCache : Dictionary<String, IXCPVariable>
    {
        #region Constants

        /// <summary>
        /// Lower bound for the capacity; the constructor raises any smaller requested size to this
        /// value.
        /// </summary>
        public const Int32 MINIMUM_CACHE_SIZE = 10;

        #endregion

        #region Fields

        XCPCANDriver mDriver = null;

        #endregion

        public int CacheSize { get { return mCacheSize; } }
        int mCacheSize = MINIMUM_CACHE_SIZE;

        /// <summary>
        /// The same clamped value sizes both the base dictionary and CacheSize, so a request of 5
        /// gives 10 while the default 50 stays 50.
        /// </summary>
        public XCPCache(XCPCANDriver driver, Int32 cacheSize = 50) 
            : base(Math.Max(cacheSize, MINIMUM_CACHE_SIZE))
        {
            if (driver == null)
            {
                throw new ArgumentNullException("XCP Driver must not be null!");
            }

            mDriver = driver;
            mCacheSize = Math.Max(cacheSize, MINIMUM_CACHE_SIZE);
        }

        /// <summary>
        /// Lookup order is cache, then device measurements, then device characteristics, so a name
        /// found in both device tables resolves to the measurement.
        /// </summary>
        public Boolean Hit(String name, out IXCPVariable variable)
        {
            if (TryGetValue(name, out variable))
            {
                return true;
            }
            else
            {
                Measurement measurement;
                if (mDriver.ActiveASAPDevice.Measurements.TryGetValue(name, out measurement))
                {
                    UpdateCache(measurement);
                    variable = measurement;

                    return true;
                }
                else
                {
                    Characteristic characteristic;
                    if (mDriver.ActiveASAPDevice.Characteristics.TryGetValue(name, out characteristic))
                    {
                        UpdateCache(characteristic);
                        variable = characteristic;

                        return true;
                    }
                    else
                    {
                        variable = null;
                        return false;
                    }
                }
            }
        }

        public Boolean Hit(String name, out Measurement measurement)
        {
            IXCPVariable variable;

            // A cached entry of a different variable type does not count as a hit; the lookup
            // falls through to the device's measurement table instead.
            if (TryGetValue(name, out variable) &&
                variable is Measurement)
            {
                measurement = variable as Measurement;
                return true;
            }
            else if (mDriver.ActiveASAPDevice.Measurements.TryGetValue(name, out measurement))
            {
                // If the name is already cached as another variable type, that entry is
                // replaced.
                UpdateCache(measurement);
                
                return true;
            }
            else
            {
                variable = null;
                return false;
            }
        }

        public Boolean Hit(String name, out Characteristic characteristic)
        {
            IXCPVariable variable;

            // Mirrors the measurement overload: only a cached Characteristic is a hit, otherwise
            // the device's characteristic table is searched and the result cached.
            if (TryGetValue(name, out variable) &&
                variable is Characteristic)
            {
                characteristic = variable as Characteristic;
                return true;
            }
            else if (mDriver.ActiveASAPDevice.Characteristics.TryGetValue(name, out characteristic))
            {
                UpdateCache(characteristic);

                return true;
            }
            else
            {
                variable = null;
                return false;
            }
        }
        
        /// <summary>
        /// Overwriting a name already present, or adding while below capacity, never evicts; only a
        /// new name at capacity removes one entry first, so this path keeps Count from growing past
        /// CacheSize.
        /// </summary>
        void UpdateCache(IXCPVariable variable)
        {
            if (this.ContainsKey(variable.Name) || this.Count < CacheSize)
            {
                this[variable.Name] = variable;
            }
            else
            {
                // The evicted key is simply whichever one the dictionary enumerates first; no
                // access order or recency is tracked.
                this.Remove(this.Keys.First());
                // The name is not present in this branch, so Add does not see a duplicate key.
                this.Add(variable.Name, variable);
            }
        }
    }
}
