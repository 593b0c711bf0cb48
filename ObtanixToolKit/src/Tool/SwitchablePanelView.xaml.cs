using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.DataAccess;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Defines the attributes for a switchable panel view.
    /// </summary>
    public class SwitchablePanelView : CanvasContainerView
    {
        #region Private Fields
        private readonly StatusImageContentControl _statusImage;
        #endregion Private Fields

        #region Constructor
        /// <summary>
        /// Creates a new <see cref="SwitchablePanelView"/> for the <see cref="WpfPresentationFactory"/>.
        /// </summary>
        public SwitchablePanelView(WpfPresentationFactory presentationFactory, System.IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(presentationFactory, serviceProvider, userInteraction)
        {
            DataContextChanged += SwitchablePanelView_DataContextChanged;
            // The icon starts blank until a status arrives.
            _statusImage = new StatusImageContentControl()
            {
                Width = 16,
                Height = 16,
                Focusable = false,
                Image = StatusImage.NoImage
            };

            // The status image always resides here in case we need to switch data contexts.
            // The child elements have the responsibility of setting their own data context bindings,
            // which would lock status into a bound to one data context.
            Children.Add(_statusImage);
            // Clips the children to the panel's bounds.
            ClipToBounds = true;
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Indicates the <see cref="ParameterStatus"/> of the relevant parameter.
        /// </summary>
        public ParameterStatus Status
        {
            get { return (ParameterStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
        public static readonly DependencyProperty StatusProperty =
           DependencyProperty.Register("Status", typeof(ParameterStatus), typeof(SwitchablePanelView), new PropertyMetadata(StatusChanged));
        #endregion Properties

        #region Changed Handlers
        static void StatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panelView = d as SwitchablePanelView;
            if (panelView != null)
            {
                var newValue = (ParameterStatus)e.NewValue;
                // Connecting, NotSubscribed and Stale show a warning; Error shows an error; every
                // other status shows no image.
                if (newValue == ParameterStatus.Connecting ||
                    newValue == ParameterStatus.NotSubscribed ||
                    newValue == ParameterStatus.Stale)
                {
                    panelView._statusImage.Image = StatusImage.Warning;
                }
                else if (newValue == ParameterStatus.Error)
                {
                    panelView._statusImage.Image = StatusImage.Error;
                }
                else
                {
                    panelView._statusImage.Image = StatusImage.NoImage;
                }
            }
        }
        #endregion Changed Handlers

        #region Visual Children
        public override IEnumerable<FrameworkElement> ChildElements
        {
            // The status image is always a child but is excluded here, so callers only see the
            // content elements.
            get { return Children.Cast<FrameworkElement>().Where(child => child != _statusImage); }
        }
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Supplies the peer that gives this panel its automation ID.
            return new SwitchablePanelViewAutomationPeer(this);
        }
        #endregion Visual Children

        #region Data Context
        void SwitchablePanelView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Before the view gets a valid data context it has its desired values set as the local values of the 
            // dependency properties. Those data bindings need to be cleared before setting new ones or
            // the view will be bound to the local default values.
            System.Windows.Data.BindingOperations.ClearAllBindings(this);

            // Any other data context, including null, leaves the panel without bindings.
            if (e.NewValue is SwitchablePanelViewModel)
            {
                // Common to most views and they must bind before setting visual children at least.
                SetBinding(WidthProperty, "Width");
                SetBinding(HeightProperty, "Height");
                SetBinding(Canvas.TopProperty, "Top");

                // Datacontext inheritance cannot use Canvas.Left="{Binding Path=Left}" because fo the
                // explicit path.
                SetBinding(Canvas.LeftProperty, "Left");

                // Bind the status of the panel to the image status
                SetBinding(StatusProperty, "Status");

                // The status icon is collapsed while designing.
                var visibilityBinding =
                    new System.Windows.Data.Binding("IsDesigning")
                    {
                        Converter = new BooleanTrueToVisibilityCollapsedConverter(),
                    };

                _statusImage.SetBinding(VisibilityProperty, visibilityBinding);

                var tooltipBinding =
                    new System.Windows.Data.Binding("Error");
                // The tooltip shows the view model's Error text.
                _statusImage.SetBinding(ToolTipProperty, tooltipBinding);
            }
        }
        #endregion Data Context
    }
}
