// State shared by the objects of one document while it is read or written with a BinaryFormatter.
using System;
using System.Collections.Generic;

namespace Obtanix.DataAccess.Serialization
{
    /// <summary>
    /// Passed as StreamingContext.Context. Holds the file version and values parked by one object for
    /// another (or for itself after deserialization); DeserializationFinished runs once the whole
    /// graph is read.
    /// </summary>
    public class DocumentSerializationContext : IServiceProvider
    {
        private readonly Dictionary<Tuple<object, string>, object> _temporaries = new Dictionary<Tuple<object, string>, object>(new KeyComparer());

        public event Action<DocumentSerializationContext> DeserializationFinished;

        public DocumentSerializationContext(int version)
        {
            Version = version;
        }

        public int Version { get; private set; }

        /// <summary>
        /// Services of the document being read (set by the document), offered to the objects it holds.
        /// </summary>
        public IServiceProvider ServiceProvider { get; set; }

        public object GetService(Type serviceType)
        {
            return ServiceProvider == null ? null : ServiceProvider.GetService(serviceType);
        }

        /// <summary>
        /// True for a context that converts a document's older components into their current form.
        /// </summary>
        public virtual bool ShouldConvertComponents
        {
            get { return false; }
        }

        public void StoreTemporary(object value, object owner, string name)
        {
            _temporaries[Tuple.Create(owner, name)] = value;
        }

        public object RetrieveTemporary(object owner, string name)
        {
            object value;
            return _temporaries.TryGetValue(Tuple.Create(owner, name), out value) ? value : null;
        }

        public T RemoveTemporary<T>(object owner, string name)
        {
            var key = Tuple.Create(owner, name);
            object value;
            if (!_temporaries.TryGetValue(key, out value)) return default(T);
            _temporaries.Remove(key);
            return (T)value;
        }

        public void SignalDeserializationFinished()
        {
            Action<DocumentSerializationContext> finished = DeserializationFinished;
            DeserializationFinished = null;
            if (finished != null) finished(this);
        }

        /// <summary>
        /// Owners are told apart by identity, not by their Equals.
        /// </summary>
        private sealed class KeyComparer : IEqualityComparer<Tuple<object, string>>
        {
            public bool Equals(Tuple<object, string> x, Tuple<object, string> y)
            {
                return ReferenceEquals(x.Item1, y.Item1) && x.Item2 == y.Item2;
            }

            public int GetHashCode(Tuple<object, string> key)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(key.Item1) ^ (key.Item2 ?? string.Empty).GetHashCode();
            }
        }
    }
}
