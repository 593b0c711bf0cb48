/*
 * Presents a tool document's name, version and description, plus a panel descriptor's location,
 * size and dock style, as bindable properties. The constructor subscribes to change events on both
 * the document and the descriptor, and Dispose removes both subscriptions before raising Disposed.
 * Any document change refreshes all three text properties, while a descriptor change refreshes
 * Height only when the changed property is "Size". Implementing IComponent with a settable Site
 * lets the designer site it like any other component.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows.Forms;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    [Designer(typeof(ToolPropertiesPanelDesigner))]
    public class ToolPropertiesPanelViewModel : IDisposable, INotifyPropertyChanged, IComponent
    {
        private readonly ToolDocument _toolDocument;
        private readonly ToolPropertiesPanelDescriptor _descriptor;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Disposed;

        public ToolPropertiesPanelViewModel(ToolDocument toolDocument, ToolPropertiesPanelDescriptor descriptor)
        {
            _toolDocument = toolDocument;
            _descriptor = descriptor;
            _toolDocument.ToolPropertyChanged += ToolPropertyChanged;
            _descriptor.PropertyChanged += DescriptorPropertyChanged;
        }

        public void Dispose()
        {
            _descriptor.PropertyChanged -= DescriptorPropertyChanged;
            _toolDocument.ToolPropertyChanged -= ToolPropertyChanged;
            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }

        public ISite Site { get; set; }

        public LocalizedString Name
        {
            get { return _toolDocument.ToolName; }
        }

        public LocalizedString Version
        {
            // Built anew on each read by putting "Version " in front of the document's version
            // text.
            get { return new LocalizedString("Version " + _toolDocument.Version); }
        }

        public LocalizedString Description
        {
            get { return _toolDocument.Description; }
        }

        /// <summary>
        /// In effect read-only: the setter discards its value, so the descriptor's location never
        /// changes through this property.
        /// </summary>
        public Point Location
        {
            get { return _descriptor.Location; }
            set {}
        }

        public Size Size
        {
            get { return _descriptor.Size; }
            set { _descriptor.Size = value; }
        }

        /// <summary>
        /// A double view onto Size.Height. The setter returns early when the value already equals
        /// the current height. Otherwise it truncates to int, so 40.7 becomes 40, keeps the width
        /// and stores a new Size in the descriptor.
        /// </summary>
        public double Height
        {
            get { return Size.Height; }
            set
            {
                if (value == Size.Height)
                {
                    return;
                }
                Size = new Size(Size.Width, (int)value);
                // If the descriptor raises "Size" for this change, DescriptorPropertyChanged
                // signals Height as well, so listeners may see it twice.
                SignalPropertyChanged(() => Height);
            }
        }

        public DockStyle Dock
        {
            get { return _descriptor.Dock; }
        }

        /// <summary>
        /// The name of the changed property is ignored, and all three document-derived texts are
        /// refreshed for any change.
        /// </summary>
        private void ToolPropertyChanged(string property)
        {
            SignalPropertyChanged(() => Name);
            SignalPropertyChanged(() => Version);
            SignalPropertyChanged(() => Description);
        }

        private void DescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Size")
            {
                SignalPropertyChanged(() => Height);
            }
        }

        /// <summary>
        /// Notifications go out only when at least one handler is attached.
        /// </summary>
        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Notify(property);
            }
        }
    }
}
