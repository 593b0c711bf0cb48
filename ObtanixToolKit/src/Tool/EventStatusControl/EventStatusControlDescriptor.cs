/*
 * Describes an event-status control in a tool document and keeps it in step with its parameter's
 * EventStatusDescriptor. The descriptor's attributes become child EventStatusColumn nodes: one per
 * plain attribute, a constant-string column for constant string attributes, and one per named bit
 * of a bit vector. SetDescriptor fills or synchronizes these children, and then rebuilds the
 * command labels. CreateControl builds an EventStatus control from this state and records a
 * BindingCollection for it in _bindings. Those bindings are removed when the control is disposed,
 * moved to a copy by DeepCopy(Control), or dropped by Dispose. The serialization constructor and
 * the OnDeserialized handler upgrade documents written in older format versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Drawing.Design;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.DataAccess.UI.PropertyGrid;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;
using Obtanix.Utility;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ListView;
using Obtanix.ToolKit.Tool.Localization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
	[Serializable]
	public class EventStatusControlDescriptor : ToolKit.ToolGraph.Node, IControlDescriptor,
	                                            ISpecificationChangeListener, ISerializable, IParameterAssociate, IDeviceAssociate, ILocalizable, IExtenderProvider, ICompatibleTypesFilterProvider
	{
		#region members

		/// <summary>
		/// Default placement of 550 by 300 at the origin, used until Location, Size or
		/// deserialization changes it.
		/// </summary>
		private Rectangle _bounds = new Rectangle( 0, 0, 550, 300 );
		private ToolParameterName _toolParameterName;
		private EventStatusDescriptor _descriptor;
		/// <summary>
		/// Maps each command of the descriptor to its button label. SetDescriptor and
		/// CreateLocalizedCommands replace the whole dictionary, while the localization-index
		/// methods replace its values in place.
		/// </summary>
		private Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> _localizedCommands;

		/// <summary>
		/// Keys are the EventStatus controls made by CreateControl, each mapped to the bindings
		/// that tie it to this descriptor.
		/// </summary>
		private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

		#endregion
		#region constructors

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="descriptor"></param>
		private EventStatusControlDescriptor( EventStatusControlDescriptor descriptor )
		{
			_bounds = descriptor._bounds;
			// The ParameterName and DeviceName setters mutate _toolParameterName, so the copy gets
			// its own instance and edits to it stay out of the original.
			_toolParameterName = new ToolParameterName( descriptor._toolParameterName );
			// EventStatusDescriptor is currently immutable and never changes (only specifically replaced)
			_descriptor = descriptor._descriptor;
			// localized commands is immutable and never changes (only specifically replaced)
			_localizedCommands = descriptor._localizedCommands;
			// Each column is cloned so width and visibility edits on the copy stay separate.
			// Bindings are not carried over here.
			foreach ( EventStatusColumn child in descriptor.Children )
			{
				AddChild( child.DeepClone( ) );
			}
		}

		public EventStatusControlDescriptor( ToolParameterName toolParameterName, EventStatusDescriptor parameterDescriptor )
		{
			_toolParameterName = toolParameterName;
			// On a new instance _descriptor is null and Children is empty, so SetDescriptor only
			// populates the columns. The command labels are then built from the descriptor that
			// was just set.
			SetDescriptor( parameterDescriptor );			
			CreateLocalizedCommands( );
		}

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected EventStatusControlDescriptor( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
			// A null Context leaves ctx null, and every version check below treats that as the
			// current format.
			DocumentSerializationContext ctx = (DocumentSerializationContext)context.Context;
			_bounds = info.Get<Rectangle>( "Bounds" );
			// Some documents hold a plain ParameterName under this key. It is wrapped with a null
			// device name.
			if ( info.CanGetValue( "_parameterName", typeof( ToolParameterName ) ) )
			{
				_toolParameterName = info.Get<ToolParameterName>( "_parameterName" );
			}
			else
			{
				_toolParameterName = new ToolParameterName((DeviceName)null, info.Get<ParameterName>("_parameterName"));
			}
			_descriptor = (EventStatusDescriptor)info.GetValue("_descriptor", typeof( EventStatusDescriptor ) );
			// Documents below version 15 get an empty attribute list in place of the stored
			// descriptor.
			if ( ctx != null && ctx.Version < 15 )
			{
				_descriptor = new EventStatusDescriptor(new List<EventStatusDescriptor.AttributeDescriptor>( ) );
			}
			// Versions above 47, or no context, read the dictionary directly. Versions 31 to 47
			// read it through a converter, and its Commands are assigned only after the whole
			// document has been deserialized. Anything older rebuilds the labels from the
			// descriptor.
			if ( ctx == null || ctx.Version > 47 )
			{
				_localizedCommands = (Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>) info.GetValue( "_localizedCommands", typeof( Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> ) );
			}
			else if ( ctx.Version > 30 && ctx.Version < 48 )
			{
				Version47FormatClassConverter formatClassConverter = info.Get<Version47FormatClassConverter>( "_localizedCommands" );
				ctx.DeserializationFinished += ( instance ) => { _localizedCommands = formatClassConverter.Commands; };
			}
			else
			{
				CreateLocalizedCommands( );
			}
		}

		[OnDeserialized]
		private void Deserialized( StreamingContext context )
		{
			// The descriptor is finished first because the column rebuilds below read its
			// Attributes.
			_descriptor.FinishDeserializing( context );
			DocumentSerializationContext ctx = (DocumentSerializationContext) context.Context;
			// Documents older than version 30 have their columns rebuilt from the descriptor's
			// attributes, with bit vectors expanded into one column per named bit.
			if ( ctx != null && ctx.Version < 30 )
			{
				foreach ( EventStatusDescriptor.AttributeDescriptor attributeDescriptor in _descriptor.Attributes )
				{
					if ( attributeDescriptor.DataTypeDescriptor is BitVectorDescriptor )
					{
						AddBitVectorColumns( attributeDescriptor );							
					}
					else
					{
						AddEventStatusColumn(attributeDescriptor);		
					}
				}
			}
			// Before version 33, constant string attributes appear as plain columns. Each is
			// replaced at the same index by a constant-string column sized to its longest value.
			// The loop runs over a copy because Children changes inside it.
			if ( ctx != null && ctx.Version < 33 )
			{
				Node[] children = new Node[Children.Count];
				Children.CopyTo( children, 0 );
				foreach ( EventStatusColumn column in children )
				{
					if ( column.Descriptor.DataTypeDescriptor is StringDescriptor && column.Descriptor.IsConstant )
					{
						EventStatusConstantStringColumn newColumn = new EventStatusConstantStringColumn(column.Descriptor, new LocalizedEventStatusConstantString(_descriptor, column.Descriptor));
						SetConstantStringColumnWidth( newColumn );
						Children.Insert( Children.IndexOf( column ), newColumn );
						RemoveChild( column );
					}
				}
			}
		}

		#endregion
		#region ISerializable

		/// <summary>
		/// The keys written here must match those read by the serialization constructor.
		/// </summary>
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData(info, context);
			info.AddValue( "Bounds", _bounds );
			info.AddValue( "_parameterName", _toolParameterName );
			info.AddValue( "_descriptor", _descriptor );
			info.AddValue( "_localizedCommands", _localizedCommands );
		}
		
		#endregion
		#region private members

		private void _localizedCommands_CommandIndiciesChanged( object sender, EventArgs e )
		{
		}

		#endregion
		#region public members

		public override void Dispose()
		{
			// clean up the bindings, there might be ones left over...
			foreach ( KeyValuePair<Control, BindingCollection> binding in _bindings )
			{
				binding.Key.Disposed -= EventStatus_Disposed;
				binding.Value.Dispose(  );
			}
			if ( _bindings.Count > 0 )
			{
				ExtenderProviderService.Singleton.RemoveExtenderProvider( this );
			}
			_bindings.Clear(  );

			base.Dispose();
		}

		public ParameterName ParameterName
		{
			get { return _toolParameterName.ParameterName; }
			set
			{
				// Assigning the current name does nothing. Otherwise the new descriptor is looked
				// up through the DeviceApplications service, and an unknown name throws before any
				// state changes.
				if ( _toolParameterName.ParameterName.Equals( value ) )
					return;

				ToolParameterName newToolParameterName = new ToolParameterName( _toolParameterName.DeviceName, value );

				// find the new descriptor
				DeviceApplications deviceApplications = (DeviceApplications)GetService( typeof(DeviceApplications) );
				EventStatusDescriptor newDescriptor = deviceApplications.EventStatusDescriptor( newToolParameterName );
				if ( newDescriptor == null )
				{
					throw new ArgumentException("Invalid ParameterName");
				}

				// update 
				SetDescriptor( newDescriptor );

				// The edit operation captures the old and new names before the field is
				// overwritten, so the change can be undone.
				EditOperation<ParameterName> editOperation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
				_toolParameterName.ParameterName = value;
				SignalPropertyChanged(editOperation);
			}
		}

		public DeviceName DeviceName
		{
			get { return _toolParameterName.DeviceName; }
			set
			{
				// No descriptor lookup or validation is done here. Only the device part of the
				// name changes.
				EditOperation<DeviceName> editOperation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
				_toolParameterName.DeviceName = value;
				SignalPropertyChanged(editOperation);
			}
		}


		public ObservableCollection<ViewColumn> Columns
		{
			get
			{
				// Create children columns collection
				ObservableCollection<ViewColumn> columns = new ObservableCollection<ViewColumn>();
				foreach (EventStatusColumn column in Children)
				{
					columns.Add(column.ViewColumn);
				}

				return columns;
			}
			set
			{
				// The children are rebuilt from the view columns' Tags, so the incoming order
				// becomes the column order.
				Children.Clear();
				foreach(ViewColumn column in value)
				{
					EventStatusColumn node = column.Tag as EventStatusColumn;
					AddChild( node );
				}

				SignalPropertyChanged("Columns");
			}
		}

		public Point Location
		{
			get { return _bounds.Location; }
			set
			{
				// Records the old bounds and the resulting rectangle for undo before moving the
				// control.
				EditBoundsOperation editOperation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
				_bounds.Location = value;
				SignalPropertyChanged(editOperation);
			}
		}

		public Size Size
		{
			get { return _bounds.Size; }
			set
			{
				EditBoundsOperation editOperation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
				_bounds.Size = value;
				SignalPropertyChanged(editOperation);
			}
		}

		public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
		{
			// Restricts compatible parameter descriptors by EventStatusDescriptor as the data type
			// descriptor.
			get { return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof (EventStatusDescriptor)); }
		}


		public override void MoveChildUp( Node child )
		{
			base.MoveChildUp( child );
			// Raising Columns lets bound controls pick up the new column order.
			SignalPropertyChanged( "Columns" );
		}

		public override void MoveChildDown( Node child )
		{
			base.MoveChildDown( child );
			SignalPropertyChanged( "Columns" );
		}

		private void SetConstantStringColumnWidth(EventStatusConstantStringColumn constantStringColumn)
		{
			// Measures the widest constant string in the default system font, using graphics taken
			// from a temporary Label.
			var graphics = new Label().CreateGraphics();
			SizeF sz = constantStringColumn.ConstantStrings.GetLongestConstantSize( graphics, SystemFonts.DefaultFont );
			constantStringColumn.Width = sz.ToSize().Width;
			graphics.Dispose();			
		}

		private void AddEventStatusColumn( EventStatusDescriptor.AttributeDescriptor attrib )
		{
			// Constant string attributes get a constant-string column sized to their longest
			// value. Every other attribute gets a plain column.
			if ( attrib.DataTypeDescriptor is StringDescriptor && attrib.IsConstant )
			{
				EventStatusConstantStringColumn constantStringColumn = new EventStatusConstantStringColumn(attrib, new LocalizedEventStatusConstantString(_descriptor, attrib));
				SetConstantStringColumnWidth(constantStringColumn);
				AddChild(constantStringColumn);
			}
			else
			{
				AddChild( new EventStatusColumn( attrib ) );
			}
		}

		private void SynchronizeColumns()
		{
			// Adds columns for attributes and named bits that have none, then removes children
			// that match no current attribute or bit. Columns is raised once, and only if
			// something changed.
			bool changed = false;
			foreach (EventStatusDescriptor.AttributeDescriptor attrib in _descriptor.Attributes)
			{
				if ( attrib.DataTypeDescriptor is BitVectorDescriptor )
				{
					changed = AddBitVectorColumns( attrib ) || changed;
				}
				else if (!ContainsChild(attrib.Name) )
				{
					AddEventStatusColumn(attrib);
					changed = true;
				}
			}
			// The loop iterates a copy because RemoveChild alters Children.
			foreach (EventStatusColumn column in new List<Node>(Children))
			{
				if (ContainsAttribute(column) == false)
				{
					RemoveChild(column);
					changed = true;
				}
			}

			if (changed)
			{
				SignalPropertyChanged("Columns");
			}
		}

		private bool AddBitVectorColumns( EventStatusDescriptor.AttributeDescriptor attribute )
		{
			bool changed = false;
			// The index counts every entry in BitNames, including skipped ones, so each column's
			// bit position matches the real bit. For example, BitNames [A, null, C] on attribute
			// "S" yields "S:A" at position 0 and "S:C" at position 2.
			int i = -1;
			foreach ( ParameterName name in ( ( BitVectorDescriptor ) attribute.DataTypeDescriptor ).BitNames )
			{
				i++; // parallel collections...
				if ( name == null || name.EscapedName.Length < 1 )
				{
					continue;
				}

				string columnName = attribute.Name + ":" + name.DisplayName;
				// A bit that already has a column with this name is left alone, so repeated calls
				// add nothing new.
				if ( !ContainsChild( columnName ) )
				{
					AddChild( new EventStatusBitVectorColumn( attribute, i ) );
					changed = true;
				}
			}
			return changed;
		}

		private bool ContainsChild( string columnName )
		{
			foreach ( EventStatusColumn child in Children )
			{
				if ( columnName.Equals( child.Name ) )
				{
					return true;
				}
			}
			return false;
		}

		private bool ContainsAttribute( EventStatusColumn column )
		{
			// A bit-vector column matches when its name equals "attribute:bit name" for some
			// non-null bit. Any other column must equal the attribute name.
			foreach ( EventStatusDescriptor.AttributeDescriptor attrib in _descriptor.Attributes )
			{
				if ( attrib.DataTypeDescriptor is BitVectorDescriptor )
				{
					foreach ( ParameterName name in ( ( BitVectorDescriptor ) attrib.DataTypeDescriptor ).BitNames )
					{
						if ( name != null && column.Name.Equals( attrib.Name + ":" + name.DisplayName ) )
						{
							return true;
						}
					}
				}
				else if ( column.Name.Equals( attrib.Name ) )
				{
					return true;
				}
			}
			return false;
		}

		public IControlDescriptor DeepCopy()
		{
			return new EventStatusControlDescriptor( this );
		}

		public IControlDescriptor DeepCopy(Control control)
		{
			// Moves the control's bindings from this descriptor to the copy, in design mode, so
			// the existing control now edits the copy.
			EventStatusControlDescriptor descriptor = new EventStatusControlDescriptor( this );

			// update the bindings if there are any
			if ( _bindings.ContainsKey( control ) )
			{
				EventStatus eventStatus = control as EventStatus;
				RemoveBindings( eventStatus );
				descriptor.AddBindings( eventStatus, true );
			}
			return descriptor;
		}

		public Control CreateControl( bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory )
		{
			EventStatus eventStatus = new EventStatus();
			eventStatus.Tag = this;

			eventStatus.Bounds = _bounds;
			eventStatus.ParameterName = _toolParameterName.ParameterName;
			eventStatus.DeviceName = _toolParameterName.DeviceName;

			// commands first because it ends up being reset with the columns and descriptor
			eventStatus.Commands = _localizedCommands;
			eventStatus.Descriptor = _descriptor;
			eventStatus.Columns = Columns;
			// Width changes made in the view are written back to the model columns.
			eventStatus.ColumnChanged += EventStatus_ColumnChanged;

			AddBindings( eventStatus, isInDesignMode );

			return eventStatus;
		}

		private void AddBindings( EventStatus eventStatus, bool isInDesignMode )
		{
			// Disposal of the control triggers RemoveBindings. Dictionary.Add throws if the same
			// control is bound twice.
			eventStatus.Disposed += EventStatus_Disposed;
			if ( isInDesignMode )
			{
				// Design mode binds all editable properties and registers this object as an
				// extender provider. At run time only Columns is bound.
				ExtenderProviderService.Singleton.AddExtenderProvider( this );

				_bindings.Add( eventStatus, new BindingCollection( this, eventStatus, new[] { "Location", "Size", "Columns", "ParameterName", "DeviceName", "Descriptor" } ) );
			}
			else
			{
				_bindings.Add( eventStatus, new BindingCollection( this, eventStatus, new[] { "Columns" } ) );
			}
		}

		private void RemoveBindings( EventStatus eventStatus )
		{
			eventStatus.Disposed -= EventStatus_Disposed;
			_bindings[ eventStatus ].Dispose( ); // disposes the control's date bindings too.
			_bindings.Remove( eventStatus );

			// Once the last control is unbound, the extender provider registration is dropped.
			if ( _bindings.Count == 0 )
			{
				ExtenderProviderService.Singleton.RemoveExtenderProvider( this );
			}
		}

		private void EventStatus_ColumnChanged( ViewColumn viewColumn )
		{
			// Finds the model column through the view column's Tag and stores the user-resized
			// width there.
			EventStatusColumn column = viewColumn.Tag as EventStatusColumn;

			column.Width = viewColumn.Width;
		}

		private void EventStatus_Disposed(object sender, EventArgs e)
		{
			EventStatus eventStatus = sender as EventStatus;
			RemoveBindings( eventStatus );
		}

		private void SetDescriptor( EventStatusDescriptor descriptor )
		{
			// An equal descriptor is ignored.
			if ( _descriptor != null && _descriptor.Equals( descriptor ) )
			{
				return;	// avoid unnecessary work...
			}

			_descriptor = descriptor;

			bool changed = false;
			// A control with no columns yet is only populated here. Otherwise the existing columns
			// are synchronized, the command labels are rebuilt from defaults, the constant strings
			// are refreshed against the new descriptor, and live controls receive the new
			// commands.
			if ( Children.Count == 0 )
			{
				// populate the Children collection.
				foreach (EventStatusDescriptor.AttributeDescriptor attrib in _descriptor.Attributes)
				{
					if ( attrib.DataTypeDescriptor is BitVectorDescriptor )
					{
						changed = AddBitVectorColumns( attrib ) || changed;
					}
					else if ( !ContainsChild( attrib.Name ) )
					{
						AddEventStatusColumn( attrib );
						changed = true;
					}
				}
			}
			else
			{
				SynchronizeColumns( );
				CreateLocalizedCommands();

				foreach ( EventStatusColumn child in Children )
				{
					if ( child is EventStatusConstantStringColumn )
					{
						((EventStatusConstantStringColumn) child).ConstantStrings = new LocalizedEventStatusConstantString(_descriptor, child.Descriptor);
					}					
				}

				// Update all the instances of the presentation control
				foreach ( Control control in _bindings.Keys )
				{
					((EventStatus)control).Commands = _localizedCommands;
				}
			}

			
		}

		private void CreateLocalizedCommands()
		{
			// setup default localized names
			_localizedCommands = new Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString>(  );
			if ( _descriptor.Commands == null ) return;
			foreach ( EventStatusDescriptor.CommandDescriptor command in _descriptor.Commands )
			{
				_localizedCommands.Add( command, new LocalizedString( command.Name ) );
			}
		}

		public void SpecificationChanged( DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject )
		{
			EventStatusDescriptor descriptor = deviceApplications.EventStatusDescriptor( _toolParameterName );
			// When the lookup returns null, or the descriptor is unchanged, the current descriptor
			// is kept.
			if ( descriptor != null && !descriptor.Equals( _descriptor ) )
			{
				SetDescriptor( descriptor );
			}
		}


		public bool CanExtend( object extendee )
		{
			// Only EventStatus controls that this descriptor currently has bindings for are
			// extended.
			return ( extendee is EventStatus && _bindings.ContainsKey( ( Control )extendee ) );
		}

		public void AddLocalizationIndicesTo( ICollection<string> indices )
		{
			foreach ( LocalizedString command in _localizedCommands.Values )
			{
				indices.Add( command.LocalizationIndex );
			}
		}

		public void AssignLocalizationIndices()
		{
			EventStatusDescriptor.CommandDescriptor[] keys = new EventStatusDescriptor.CommandDescriptor[ _localizedCommands.Count ];
			_localizedCommands.Keys.CopyTo( keys, 0 );
			// The keys are copied into an array because the loop replaces values in the dictionary
			// while going through them.
			foreach ( EventStatusDescriptor.CommandDescriptor key in keys )
			{
				LocalizedString s = _localizedCommands[key];
				// The index is derived from the descriptor's name and the label's default text.
				_localizedCommands[key] = new LocalizedString(s.DefaultText, LocalizationProvider.GetLocalizationIndex( _descriptor.Name.AsArray, s.DefaultText ));
			}
		}

		public void ClearLocalizationIndices()
		{
			EventStatusDescriptor.CommandDescriptor[] keys = new EventStatusDescriptor.CommandDescriptor[ _localizedCommands.Count ];
			_localizedCommands.Keys.CopyTo( keys, 0 );
			foreach ( EventStatusDescriptor.CommandDescriptor key in keys )
			{
				LocalizedString s = _localizedCommands[key];
				// Keeps the default text but drops its localization index.
				_localizedCommands[key] = new LocalizedString(s.DefaultText);
			}
		}

		#endregion
		#region extender methods

		[CategoryAttribute("Appearance"), DescriptionAttribute("The set of specified command buttons for the parameter.")]
		public Dictionary<EventStatusDescriptor.CommandDescriptor, LocalizedString> GetButtons( Control EventStatus )
		{
			return _localizedCommands;
		}
		#endregion

		public override void Specify(IGraphRenderer formatter)
		{
			// Hands the parameter name, placement and shared flag to the renderer.
			formatter.RenderEventStatus(_toolParameterName, Location, Size, IsShared);
		}


	}
}
