using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;


namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// SettingsView nodes encapsulate common functional elements inherent to a Settings Tool Document.
    /// </summary>
    [Serializable]
    public class SettingsView : BaseView
    {
        #region Class Properties

        /// <summary>
        /// This event is called any time that the specification changes.
        /// </summary>
        public event Action<SettingsView> SpecificationChanged;

        #endregion Class Properties

        #region Constructor(s)

        /// <summary>
        /// Class constructor used to instantiate new settings pages.
        /// </summary>
        public SettingsView( string specification )
            : base( specification )
        {
            // The page count starts at one here; ShallowCopy clears this default page before
            // adding the source's children.
            _specification = specification;
            Pages.InsertNewPageAt(0);
        }

        #endregion Constructor(s)

        #region SettingsView - ShallowCopy(s)

        /// <summary>
        /// Presuming that the only way this SettingsView could be copied would be if we are importing an existing
        /// settings folder into an existing document, this method performs only a shallow copy, preserving only what is
        /// needed to generate a settings folder.
        /// * Specification
        /// * DeviceApplications (device name, sid description, etc.)
        /// * Pages (associated parameters)
        /// </summary>
        public SettingsView ShallowCopy()
        {
            // Only the specification, the child nodes and the designed device application go into
            // the copy; other state of this view is not carried over.
            SettingsView copy = new SettingsView( _specification );
            // Cleared so the copy holds only the source's children and not also the page the
            // constructor inserted.
            copy.Pages.Clear( );
            // Every child node is handed to the copy as it is, not just pages; no new page objects
            // are made here.
            foreach( Node page in Children )
                copy.AddChild( page );

            // When DeviceApplications has never been read, this field is still null and the copy
            // will build its own on first access.
            if( _designedDeviceApplication != null )
                copy._designedDeviceApplication = _designedDeviceApplication.ShallowCopy( );

            return copy;
        }

        #endregion SettingsView - ShallowCopy(s)

        #region ISerializable Members

        /// <summary>
        /// This constructor is called any time that a SettingsView node is being derserialized.
        /// </summary>
        /// <param name="info">Serialized data for the tool document item.</param>
        /// <param name="context">The <see cref="StreamingContext"/> for the deserialization.</param>
        public SettingsView( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            // Older streams may lack this entry; the specification then stays null, and the next
            // assignment to Specification always counts as a change.
            if( info.Exists( "_specification" ) )
                _specification = info.GetString( "_specification" );
        }

        /// <summary>
        /// This method performs the actual serialization of the SettingsView tree node.
        /// </summary>
        /// <param name="info">Serialized data for the tool document item.</param>
        /// <param name="context">The <see cref="StreamingContext"/> for the serialization.</param>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );
            // Only the specification is written here; the designed device application is rebuilt
            // from it on demand by DeviceApplications.
            info.AddValue( "_specification", _specification );
        }

        #endregion ISerializable Members

        #region IDisposable Members

        public override void Dispose()
        {
            // Call the base class to dispose of all managed and unmanaged resources...
            base.Dispose( );

            // Make sure that all delgate are released.
            SpecificationChanged = null;
        }

        #endregion IDisposable Members

        #region Class Properties

        /// <summary>
        /// This read/write property is used to determine the specification (key) for the settings view.
        /// </summary>
        public String Specification
        {
            get
            {
                return _specification;
            }

            set
            {
                // A null current value always counts as a change, even when the new value is also
                // null; a null new value against a non-null current one also counts.
                bool specificationChanged = ( _specification == null )
                                         || ( _specification.Equals( value ) == false );

                if( specificationChanged == true )
                {
                    // The edit operation must be built before the field is assigned so that it
                    // records the old value.
                    IEditOperation<String> operation = new EditOperation<String>( this, "Specification", _specification, value );

                    _specification = value;

                    // Listeners see the new value before the property change is signalled with the
                    // edit operation.
                    if( SpecificationChanged != null )
                        SpecificationChanged( this );

                    this.SignalPropertyChanged( operation );
                }
            }
        }

        /// <summary>
        /// This nested class is used to tag the settings device name...
        /// </summary>
        [Serializable]
        public class SettingsViewDeviceName : DeviceName
        {
            public SettingsViewDeviceName( string name )
                : base( name ) { }

            public override void GetObjectData( SerializationInfo info, StreamingContext context )
            {
                base.GetObjectData( info, context );
            }

            public SettingsViewDeviceName( SerializationInfo info, StreamingContext context )
                : base( info, context ) { }

            public override bool Equals( Object obj )
            {
                // Equality here ignores the name's text and checks only the type of the other
                // object.
                return ( obj is DeviceName ) ? true : false;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        public override Obtanix.DataAccess.DeviceApplications DeviceApplications
        {
            get
            {
                // Built lazily from the specification current at first access; a later change to
                // Specification does not rebuild it, which is why ChangeSidSpecification updates
                // the name itself.
                if( _designedDeviceApplication == null )
                    _designedDeviceApplication = new DesignedDeviceApplication( new SettingsViewDeviceName( _specification ), new SidDescription( _specification, null ) );

                // Each read returns a new wrapper around the same designed device application, so
                // changes made through index 0 persist.
                return new DeviceApplications( _designedDeviceApplication );
            }
        }

        #endregion Class Properties

        #region Class Properties - Private Members

        /// <summary>
        /// This member is used to contain the specification text for the settings view.
        /// </summary>
        private string _specification = null;

        private DesignedDeviceApplication _designedDeviceApplication = null;

        #endregion Class Properties - Private Members

        #region Object Overrides

        /// <summary>
        /// Return a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override String ToString()
        {
            return Name.ToString();
        }

        #endregion Object Overrides

        #region Public Methods

        /// <summary>
        /// Specification is set first so that, if the designed device application does not exist
        /// yet, DeviceApplications builds it from the new specification.
        /// </summary>
        public void ChangeSidSpecification( ISidDocument specificationDoc, ISynchronizeInvoke synchronizingObject, IUserMessages specificationChangedReport )
        {
            // First update the model, and then the UI.
            Specification = specificationDoc.Specification;
            DeviceApplications[ 0 ].SidDocument = specificationDoc;

            // This Name property is assigned the same way the wizard assigns it to a new SettingsView...
            DeviceApplications[ 0 ].Name.LocalizedName = new LocalizedString( specificationDoc.Specification );
            // Listeners are told only after the model, the SID document and the name have all been
            // updated.
            NotifySpecificationChangedListeners( this, specificationChangedReport, synchronizingObject );
        }

        public void Export( IParameterDocument paramDoc, IExportFormatter formatter )
        {
            // Pages are exported in their order in the collection, each writing into the same
            // parameter document.
            foreach( Page page in Pages )
            {
                page.Export( paramDoc, formatter );
            }
        }

        /// <summary>
        /// Sets the device name for the tool, pages, and parameters.
        /// </summary>
        /// <param name="deviceName">device name to set</param>
        public void UpdateOnImport( DeviceName deviceName )
        {
            // The view itself is not updated, only its descendants.
            foreach( Node child in Children )
            {
                UpdateDeviceNames( child, deviceName );
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Identifies which nodes of the tool are permitted to be moved upward in the tree
        /// </summary>
        /// <param name="child">node to be moved</param>
        /// <returns>if the item can be moved</returns>
        public override bool CanMoveChildUp( Node child )
        {
            // Only pages can move; any other child is always refused.
            if( (child is Page) == false )
                return false;

            int page = Pages.GetIndexOf( (Page)child );
            // The first page cannot move up; any later index can.
            return ( page == 0 ) ? false : true;
        }

        // Recursively updates all device names.
        private void UpdateDeviceNames( Node node, DeviceName deviceName )
        {
            // Descendants are updated before the node itself, so the walk is depth-first and
            // post-order.
            foreach( Node child in node.Children )
                UpdateDeviceNames( child, deviceName );

            IDeviceAssociate deviceAssociate = node as IDeviceAssociate;

            // Nodes that carry no device association are passed through without change.
            if( deviceAssociate == null )
                return;

            deviceAssociate.DeviceName = deviceName;
        }

        #endregion Private Methods

        #region Specification Visitor Members

        public override void Specify( IGraphRenderer formatter )
        {
            // Reading DeviceApplications here may create the designed device application if it has
            // not yet been built.
            formatter.RenderSettingsView( Name, IsShared, DeviceApplications );
        }

        #endregion Specification Visitor Members
    }
}
