/*
 * Packs Windows Forms controls into a ToolKitSerializationStore for the designer's serialization
 * services and rebuilds them through a PresentationFactory. The untyped Serialize/Deserialize pair
 * handles whole selections. The ComponentSerializationService overrides check their arguments and
 * the store's type, then forward to the matching store method. The provider remembers the store it
 * created last, so Deserialize(object) can rebuild from that store's live descriptors instead of
 * its saved stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ParameterGroup;

namespace Obtanix.ToolKit
{
    public class DesignerSerializationProvider : ComponentSerializationService, IDesignerSerializationService
    {
        #region Fields

        private readonly IServiceProvider _serviceProvider;
        private readonly PresentationFactory _presentationFactory;
        /// <summary>
        /// Both Serialize(ICollection) and CreateStore set this, so whichever ran last decides
        /// which store the identifier check in Deserialize(object) recognises.
        /// </summary>
        private ToolKitSerializationStore _lastCreatedStore;

        #endregion

        #region Constructor

        /// <summary>
        /// The service provider must supply IDesignerHost, because overloads without a container
        /// find their target container through it.
        /// </summary>
        public DesignerSerializationProvider(IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            _serviceProvider = serviceProvider;
            _presentationFactory = presentationFactory;
        }

        #endregion

        #region IDesignerSerializationService Members

        /// <summary>
        /// Every call starts a fresh store and replaces the remembered one. Entries that are not
        /// Controls are dropped without error, so an empty selection yields a closed store with no
        /// descriptors.
        /// </summary>
        public object Serialize(ICollection objects)
        {
            _lastCreatedStore = new ToolKitSerializationStore();

            var controls = new List<Control>();

            foreach (var obj in objects)
            {
                var control = obj as Control;
                if (control != null)
                {
                    controls.Add(control);
                }
            }

            // AddObjects skips any control held directly in another selected control's Controls.
            // Close then snapshots deep copies into the stream, after which further adds are
            // ignored.
            _lastCreatedStore.AddObjects(controls);
            _lastCreatedStore.Close();

            return _lastCreatedStore;
        }

        /// <summary>
        /// Anything other than a ToolKitSerializationStore raises ArgumentException. A store whose
        /// Identifier matches the remembered one is rebuilt from its in-memory descriptors; any
        /// other store, such as one loaded from a stream, is rebuilt from its saved bytes.
        /// </summary>
        public ICollection Deserialize(object serializationData)
        {
            if (!(serializationData is ToolKitSerializationStore))
            {
                throw new ArgumentException("SerializerBadSerializationObject");
            }

            var store = serializationData as ToolKitSerializationStore;

            if (_lastCreatedStore != null)
            {
                if (_lastCreatedStore.Identifier.Equals(store.Identifier))
                {
                    return _lastCreatedStore.GetControls(_serviceProvider, _presentationFactory);
                }
            }

            return store.Deserialize(_serviceProvider, _presentationFactory);
        }

        #endregion

        #region ComponentSerializationService Members

        /// <summary>
        /// Returns an empty open store and remembers it, so passing this same store to
        /// Deserialize(object) later takes the in-memory path.
        /// </summary>
        public override SerializationStore CreateStore()
        {
            _lastCreatedStore = new ToolKitSerializationStore();
            return _lastCreatedStore;
        }

        public override ICollection Deserialize(SerializationStore store)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            var tookitStore = store as ToolKitSerializationStore;
            // The type check runs before tookitStore is used, so the null that as gives for a
            // foreign store is never dereferenced.
            if (!(store is ToolKitSerializationStore))
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            return tookitStore.Deserialize(_serviceProvider, _presentationFactory);
        }

        /// <summary>
        /// Builds into the caller's container without consulting the service provider; that
        /// container must also be an IServiceProvider.
        /// </summary>
        public override ICollection Deserialize(SerializationStore store, IContainer container)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            var tookitStore = store as ToolKitSerializationStore;
            if (!(store is ToolKitSerializationStore))
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            return tookitStore.Deserialize(_presentationFactory, container);
        }

        /// <summary>
        /// After the same checks, the store builds the controls into container, and nothing is
        /// returned to this caller.
        /// </summary>
        public override void DeserializeTo(SerializationStore store, IContainer container, bool validateRecycledTypes, bool applyDefaults)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            var tookitStore = store as ToolKitSerializationStore;
            if (!(store is ToolKitSerializationStore))
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            tookitStore.DeserializeTo(_presentationFactory, container, validateRecycledTypes, applyDefaults);
        }

        /// <summary>
        /// Load casts the deserialized root object to ToolKitSerializationStore, so a stream
        /// holding anything else throws InvalidCastException.
        /// </summary>
        public override SerializationStore LoadStore(System.IO.Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            return ToolKitSerializationStore.Load(stream, _serviceProvider);
        }

        /// <summary>
        /// AddObject casts value to Control, so a non-Control throws InvalidCastException; adds
        /// after the store is saved are ignored.
        /// </summary>
        public override void Serialize(SerializationStore store, object value)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var toolKitStore = store as ToolKitSerializationStore;
            if (!(store is ToolKitSerializationStore))
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            toolKitStore.AddObject(value);
        }

        /// <summary>
        /// Takes the same path as Serialize, so absolute and relative requests are stored
        /// identically.
        /// </summary>
        public override void SerializeAbsolute(SerializationStore store, object value)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var toolKitStore = store as ToolKitSerializationStore;
            if (!(store is ToolKitSerializationStore))
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            toolKitStore.AddObject(value);
        }

        /// <summary>
        /// Passes absolute as false; SerializeMemberAbsolute differs only by passing true.
        /// </summary>
        public override void SerializeMember(SerializationStore store, object owningObject, System.ComponentModel.MemberDescriptor member)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            if (owningObject == null)
            {
                throw new ArgumentNullException("owningObject");
            }

            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            var toolKitStore = store as ToolKitSerializationStore;
            if (!(store is ToolKitSerializationStore))
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            toolKitStore.AddMember(owningObject, member, false);
        }

        public override void SerializeMemberAbsolute(SerializationStore store, object owningObject, System.ComponentModel.MemberDescriptor member)
        {
            if (store == null)
            {
                throw new ArgumentNullException("store");
            }

            if (owningObject == null)
            {
                throw new ArgumentNullException("owningObject");
            }

            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            var toolKitStore = store as ToolKitSerializationStore;
            if (!(store is ToolKitSerializationStore))
            {
                throw new InvalidOperationException("DesignerSerializationProviderUnknownStore");
            }

            toolKitStore.AddMember(owningObject, member, true);
        }

        #endregion
    }
}
