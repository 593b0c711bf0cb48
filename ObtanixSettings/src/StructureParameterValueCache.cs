/*
 * Holds a structure parameter's value in memory and acts as an update source without any session.
 * Writes store the value at once and report success synchronously. They then raise ValueUpdated
 * and finally set HasChanges, which raises Changed. UpdateValue just raises ValueUpdated
 * synchronously with the stored value, ignoring priority. Serialization keeps only the descriptor
 * and the text value.
 */
using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings {
	[Serializable]
	internal class StructureParameterValueCache : IStructureParameterValueCache, IUpdateValue, ISerializable {
		private readonly StructureParameterDescriptor _descriptor;
		private bool _hasChanges;

		/// <summary>
		/// Starts from the descriptor's initial value, so IsValued follows whether that value is
		/// null.
		/// </summary>
		public StructureParameterValueCache(StructureParameterDescriptor descriptor)
			: this(descriptor, descriptor.InitialValue) {
		}

		public StructureParameterValueCache(StructureParameterDescriptor descriptor, TextValue value) {
			_descriptor = descriptor;
			TextValue = value;
		}

		protected StructureParameterValueCache(SerializationInfo info, StreamingContext context) {
			_descriptor = (StructureParameterDescriptor)info.GetValue("_descriptor", typeof(StructureParameterDescriptor));
			TextValue = (TextValue)info.GetValue("TextValue", typeof(TextValue));
		}

		/// <summary>
		/// HasChanges and event subscribers are not written, so a deserialized cache starts with no
		/// changes and no handlers.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("_descriptor", _descriptor);
			info.AddValue("TextValue", TextValue);
		}

		public event Action<IUpdateValue> ValueUpdated;

		public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) {
			ValueUpdated += valueUpdated;
		}

		public bool IsWriting {
			get { return false; }
		}

		public bool IsValued {
			get { return TextValue != null; }
		}

		/// <summary>
		/// Does nothing, so a cache becomes unvalued only if null is written to it.
		/// </summary>
		public void BeUnvalued() {
		}

		public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority) {
			TextValue = value;
			if (writeFinished != null)
				writeFinished(true);
			IndicateValueUpdated();
			HasChanges = true;
		}

		public void AbortReadRequest() {
		}

		public void AbortWriteRequest() {
		}

		public bool IsReadRestricted {
			get { return false; }
		}

		public bool IsWriteRestricted {
			get { return false; }
		}

		public TextValue TextValue {
			get;
			private set;
		}

		public bool HasChanges {
			get { return _hasChanges; }
			// Changed fires on every assignment, even when the flag keeps its value, so
			// ClearChanges always notifies.
			private set {
				_hasChanges = value;
				if (Changed != null)
					Changed();
			}
		}

		public void ClearChanges() {
			HasChanges = false;
		}

		public event Action Changed;


		public void UpdateValue() {
			IndicateValueUpdated();
		}

		public void UpdateValue(int priority) {
			UpdateValue();
		}

		public ISession Session {
			get {
				return null;
			}
			set {
				throw new System.InvalidOperationException("The method or operation is not implemented.");
			}
		}

		public DateTime ValueUpdatedTime {
			get {
				throw new System.InvalidOperationException("The method or operation is not implemented.");
			}
			set {
				throw new System.InvalidOperationException("The method or operation is not implemented.");
			}
		}

		private void IndicateValueUpdated() {
			if (ValueUpdated != null)
				ValueUpdated(this);
		}
	}
}
