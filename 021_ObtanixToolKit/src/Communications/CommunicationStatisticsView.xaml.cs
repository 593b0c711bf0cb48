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
        /// The window has no content of its own; its XAML declares only the CustomWindow root.
        /// </summary>
        public CommunicationStatisticsView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
