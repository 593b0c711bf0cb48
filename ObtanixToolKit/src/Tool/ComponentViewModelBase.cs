/*
 * Wraps a change-notifying descriptor object as a component view model and exposes its Location
 * and Size through reflection, along with derived Left, Top, Width and Height values. Reads go
 * straight to the descriptor's property of the same name. Writes go through
 * TrySetDescriptorPropertyValue, which does nothing unless the instance was built with
 * propagateChanges. The constructor subscribes to the descriptor's PropertyChanged and Dispose
 * removes that subscription; in between, descriptor changes are re-raised with this object as
 * sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Reflection;
using Linq;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    public class ComponentViewModelBase : INotifyPropertyChanged, IServiceProvider, IComponent
    {
        public event EventHandler Disposed;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The constructor subscribes to this descriptor's events, so a null descriptor makes the
        /// constructor throw at that point.
        /// </summary>
        private readonly INotifyPropertyChanged _descriptor;
        private Boolean _tabStop;
        /// <summary>
        /// When false, every write through TrySetDescriptorPropertyValue is dropped and the
        /// descriptor keeps its value.
        /// </summary>
        private Boolean _propagateChanges;
        
        public ComponentViewModelBase(INotifyPropertyChanged descriptor, IServiceProvider serviceProvider, bool propagateChanges)
        {
            _descriptor = descriptor;
            _descriptor.PropertyChanged += DescriptorPropertyChanged;
            ServiceProvider = serviceProvider;
            _propagateChanges = propagateChanges;
        }

        /// <summary>
        /// Unsubscribes before raising Disposed, so the descriptor no longer reaches this object
        /// while Disposed handlers run.
        /// </summary>
        public virtual void Dispose()
        {
            _descriptor.PropertyChanged -= DescriptorPropertyChanged;
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        public Point Location
        {
            // If the descriptor has no Location property, the lookup yields null, and unboxing
            // null into Point throws.
            get { return (Point)GetDescriptorPropertyValue(() => Location); }
            set
            {
                if (value == Location) return;
                TrySetDescriptorPropertyValue(() => Location, value);
            }
        }

        public Double Top
        {
            get { return Location.Y; }
            set
            {
                if (value == Location.Y) return;
                // The double is truncated to an integer: setting Top to 10.7 stores Y = 10.
                Location = new Point(Location.X, (Int32)value);
                SignalPropertyChanged(() => Top);
            }
        }

        public Double Left
        {
            get { return Location.X; }
            set
            {
                if (value == Location.X) return;
                Location = new Point((Int32)value, Location.Y);
                SignalPropertyChanged(() => Left);
            }
        }

        public Size Size
        {
            get { return (Size)GetDescriptorPropertyValue(() => Size); }
            set
            {
                if (value == Size) return;
                TrySetDescriptorPropertyValue(() => Size, value);
            }
        }

        public Double Width
        {
            get { return Size.Width; }
            set
            {
                if (value == Size.Width) return;
                Size = new Size((Int32)value, Size.Height);
                SignalPropertyChanged(() => Width);
            }
        }

        public Double Height
        {
            get { return Size.Height; }
            set
            {
                if (value == Size.Height) return;
                Size = new Size(Size.Width, (Int32)value);
                SignalPropertyChanged(() => Height);
            }
        }

        public Boolean TabStop
        {
            get { return _tabStop; }
            set
            {
                _tabStop = value;
                SignalPropertyChanged(() => TabStop);
            }
        }

        public ISite Site { get; set; }

	    public Node Descriptor
	    {
		    // Throws InvalidCastException when the descriptor given to the constructor is not a
		    // Node.
		    get { return (Node)_descriptor; }
	    }

	    public Object GetService(Type serviceType)
        {
            return ServiceProvider.GetService(serviceType);
        }

        protected IServiceProvider ServiceProvider { get; private set; }

        protected Boolean IsDisposed
        {
            get { return (_descriptor == null); }
        }

        /// <summary>
        /// A Location change is re-raised as Location, Left and Top, and a Size change as Size,
        /// Width and Height, because the coordinate properties are read from those two. Any other
        /// name is forwarded unchanged with this object as sender.
        /// </summary>
        protected virtual void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Location":
                    SignalPropertyChanged(() => Location);
                    SignalPropertyChanged(() => Left);
                    SignalPropertyChanged(() => Top);
                    break;
                case "Size":
                    SignalPropertyChanged(() => Size);
                    SignalPropertyChanged(() => Width);
                    SignalPropertyChanged(() => Height);
                    break;
                default:
                    PropertyChangedEventHandler handler = PropertyChanged;
                    handler?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
                    break;
            }
        }

        protected object GetDescriptorPropertyValue(Expression<Func<Object>> property)
        {
            // Finds the public descriptor property whose name BindingHelper.Name gives for the
            // expression, and returns null when the descriptor has none.
            PropertyInfo propertyInfo = _descriptor.GetType().GetProperty(BindingHelper.Name(property));
            return propertyInfo?.GetValue(_descriptor, null);
        }

        protected void TrySetDescriptorPropertyValue(Expression<Func<Object>> property, object value)
        {
            // A missing property only throws when propagation is on; with it off, the call returns
            // before any lookup.
            if (!_propagateChanges) return;
            PropertyInfo propertyInfo = _descriptor.GetType().GetProperty(BindingHelper.Name(property));
            if (propertyInfo == null)
                throw new ArgumentException(BindingHelper.Name(property) + " not found.");
            propertyInfo.SetValue(_descriptor, value);
            // Raised here as well as by any change event the descriptor itself sends for the same
            // property.
            SignalPropertyChanged(property);
        }

        protected void SignalPropertyChanged(Expression<Func<Object>> property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Notify(property);
        }

        /// <summary>
        /// Adapter bound to the descriptor's event. It forwards to the virtual overload, so
        /// subclasses can change the handling while this exact delegate stays removable in Dispose.
        /// </summary>
        private void DescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DescriptorPropertyChanged(e);
        }
    }
}
