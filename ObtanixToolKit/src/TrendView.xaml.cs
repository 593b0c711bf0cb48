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
        /// The window shows the chart host of its TrendViewModel data context.
        /// </summary>
        public TrendView()
        {
            InitializeComponent();
        }
        #endregion Constructor

    }
}
