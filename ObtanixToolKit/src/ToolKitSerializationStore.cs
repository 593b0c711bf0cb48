/*
 * Holds the controls chosen for serialization as IControlDescriptor objects. Once closed, it also
 * keeps a binary-serialized snapshot of their deep copies in a memory stream. Adds are accepted
 * only while open; Close or Save writes the snapshot and blocks further adds. Deserialize builds
 * fresh controls from the snapshot through a PresentationFactory, whereas GetControls builds them
 * from the live list. As an ISerializable object it saves only its identifier, stream and closed
 * flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.IO;
using Obtanix.Utility;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ParameterGroup;
using Obtanix.ToolKit.Landscape;

namespace Obtanix.ToolKit
{
    [Serializable()]
    public class ToolKitSerializationStore : SerializationStore, ISerializable
    {
        #region ISerializable Members
        /// <summary>
        /// this() first draws a new Guid, which is then overwritten with the saved one. The
        /// descriptor list is not saved, so a loaded store starts empty and can only be rebuilt
        /// from its stream.
        /// </summary>
        protected ToolKitSerializationStore(SerializationInfo info, StreamingContext context)
            : this()
        {
            _identifier = info.Get<Guid>("_identifier");
            _stream = info.Get<MemoryStream>("_stream");
            _closed = info.GetBoolean("_closed");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_identifier", _identifier);
            info.AddValue("_stream", _stream);
            info.AddValue("_closed", _closed);
        }
        #endregion

        #region Fields

        private MemoryStream _stream;
        private List<IControlDescriptor> _controlDescriptors = new List<IControlDescriptor>();

        private bool _closed;
        private Guid _identifier;

        #endregion

        #region Properties

        public Guid Identifier
        {
            get { return _identifier; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// DesignerSerializationProvider compares this Guid to recognise the store it created last.
        /// </summary>
        public ToolKitSerializationStore()
        {
            _identifier = Guid.NewGuid();
        }
        #endregion

        #region Static Functions
        internal static ToolKitSerializationStore Load(Stream stream, IServiceProvider serviceProvider)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            return (ToolKitSerializationStore)formatter.Deserialize(stream);
        }
        #endregion

        #region SerializationStore Members
        /// <summary>
        /// Deserialize reads _stream, so Close must run first; each call replaces the stream with a
        /// new snapshot.
        /// </summary>
        public override void Close()
        {
            _stream = new MemoryStream();

            Save(_stream);
        }


        /// <summary>
        /// Always null.
        /// </summary>
        public override System.Collections.ICollection Errors
        {
            get { return null; }
        }

        /// <summary>
        /// Writes deep copies, so later edits to the live descriptors do not change what was saved.
        /// </summary>
        public override void Save(Stream stream)
        {
            _closed = true;

            IFormatter formatter = CreateFormatter();
            formatter.Serialize(stream, ControlDescriptorsCopy);
        }

        #endregion

        #region Adds

        /// <summary>
        /// A control is skipped when another control in the same collection holds it directly in
        /// its Controls: selecting a panel and its button stores only the panel's descriptor.
        /// </summary>
        public void AddObjects(ICollection<Control> controls)
        {
            if (_closed)
            {
                return;
            }

            foreach (var control in controls)
            {
                bool add = true;
                foreach (Control aControl in controls)
                {
                    if (aControl.Controls.Contains(control))
                    {
                        add = false;
                        break;
                    }
                }

                if (add)
                {
                    // A Tag that is not an IControlDescriptor is added as null.
                    _controlDescriptors.Add(control.Tag as IControlDescriptor);
                }
            }
        }

        private bool ContainsParent(Control control, ICollection<Control> controls)
        {
            if (control.Parent == null)
            {
                return false;
            }

            foreach (Control aControl in controls)
            {
                if (control.Parent == aControl)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike AddObjects, this applies no parent filtering, and obj must be a Control or the
        /// cast throws InvalidCastException.
        /// </summary>
        public void AddObject(object obj)
        {
            if (_closed)
            {
                return;
            }

            var control = (Control)obj;

            _controlDescriptors.Add(control.Tag as IControlDescriptor);
        }

        public void AddMember(object owningObject, MemberDescriptor member, bool absolute)
        {
        }

        #endregion

        #region Deserialize

        /// <summary>
        /// provider must supply an IDesignerHost, whose Container receives the built controls.
        /// </summary>
        public ICollection Deserialize(IServiceProvider provider, PresentationFactory presentationFactory)
        {
            IDesignerHost host = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;

            return Deserialize(presentationFactory, host.Container);
        }

        internal ICollection Deserialize(PresentationFactory presentationFactory, IContainer container)
        {
            // Rewinds first because Save leaves the stream positioned at its end.
            _stream.Seek(0, SeekOrigin.Begin);

            IFormatter serializer = CreateFormatter();
            ICollection descriptors = (ICollection)serializer.Deserialize(_stream);

            return GetControls(descriptors, container, presentationFactory);
        }

        /// <summary>
        /// A null container yields an empty list. Each descriptor is deep-copied, so pasting twice
        /// builds independent controls, and a null copy is skipped. The IServiceProvider check only
        /// fires once a non-null copy appears.
        /// </summary>
        private ICollection GetControls(ICollection descriptors, IContainer container, PresentationFactory presentationFactory)
        {
            var controls = new List<Control>();
            if (container != null)
            {
                foreach (object o in descriptors)
                {
                    IControlDescriptor newControl = ((IControlDescriptor)o).DeepCopy();
                    if (newControl != null)
                    {
                        if (!(container is IServiceProvider))
                        {
                            throw new ApplicationException("Unable to paste into container that is not a ServiceProvider");
                        }

                        var serviceProvider = container as IServiceProvider;
                        
                        Control control = presentationFactory.BuildView(newControl, serviceProvider, true);
                        controls.Add(control);
                        container.Add(control);
                    }
                }
            }
            return controls;
        }

        /// <summary>
        /// Uses the in-memory list, which is empty on a store loaded from a stream.
        /// </summary>
        public ICollection GetControls(IServiceProvider provider, PresentationFactory presentationFactory)
        {
            IDesignerHost host = provider.GetService(typeof(IDesignerHost)) as IDesignerHost;
            return GetControls(_controlDescriptors, host.Container, presentationFactory);
        }

        public void DeserializeTo(PresentationFactory presentationFactory, IContainer container, bool validateRecycledTypes, bool applyDefaults)
        {
            Deserialize(presentationFactory, container);
        }
        #endregion

        #region Private Methods

        private IFormatter CreateFormatter()
        {
            return new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        }

        private List<IControlDescriptor> ControlDescriptorsCopy
        {
            get
            {
                var copies = new List<IControlDescriptor>();
                foreach (var controlDescriptor in _controlDescriptors)
                {
                    copies.Add(controlDescriptor.DeepCopy());
                }

                return copies;
            }
        }

        #endregion
    }
}
