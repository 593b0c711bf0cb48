using System.Windows;
using System.Windows.Interop;
using Obtanix.Tcp.TrendMonitor;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Interaction logic for TrendView.xaml
    /// </summary>
    public partial class TrendView
    {
        #region Constructor

        /// <summary>
        /// This window has no content of its own; its XAML is an empty grid.
        /// </summary>
        public TrendView()
        {
            InitializeComponent();
        }
        #endregion Constructor

    }
}
