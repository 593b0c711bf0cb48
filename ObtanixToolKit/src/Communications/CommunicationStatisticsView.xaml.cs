using Obtanix.Update;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// Interaction logic for CommunicationStatisticsView.xaml
    /// </summary>
    public partial class CommunicationStatisticsView : CustomWindow
    {
        #region Init/Destruction

        /// <summary>
        /// Lists the sessions of the network given as DataContext, each with its
        /// CommunicationStatistics text.
        /// </summary>
        public CommunicationStatisticsView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
