namespace Obtanix.ToolKit.ToolBars {
    using System.Windows.Controls;

    /// <summary>
    /// This is the base class for a Settings Editor Window Main Toolbar.  Tools that uses
    /// the DesignedSettingsEditor should use this base class for there toolbar
    /// </summary>
    public partial class DesignedSettingsEditorToolBar : ToolBar {
        /// <summary>
        /// Constructor.  You have to be able to instantiate this tool bar for it to show up
        /// in the Visual Studio WPF editor
        /// </summary>
        public DesignedSettingsEditorToolBar() : base() {
            // InitializeComponent loads the XAML part of this partial class, and derived toolbars
            // get that content through this constructor.
            this.InitializeComponent();
        }
    }
}
