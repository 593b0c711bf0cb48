// Obtanix.Utility: lookups on SerializationInfo for entries that older serialized forms may lack.
using System;
using System.Runtime.Serialization;

namespace Obtanix.Utility
{
    public static class SerializationInfoExtensions
    {
        /// <summary>True when the serialized data holds an entry of the given name.</summary>
        public static bool Exists(this SerializationInfo info, string name)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True when the entry exists and its value is of the given type (or null).</summary>
        public static bool CanGetValue(this SerializationInfo info, string name, Type type)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Name == name)
                {
                    return entry.Value == null || type.IsInstanceOfType(entry.Value);
                }
            }
            return false;
        }

        public static T Get<T>(this SerializationInfo info, string name)
        {
            return (T)info.GetValue(name, typeof(T));
        }

        /// <summary>Sets value from the entry when it exists and holds a T; otherwise leaves value as it is.</summary>
        public static bool TryGet<T>(this SerializationInfo info, string name, ref T value)
        {
            if (!info.CanGetValue(name, typeof(T)))
            {
                return false;
            }
            value = info.Get<T>(name);
            return true;
        }
    }
}
