/*
 * A row view that takes part in value alignment: it reports where its value could start and, when
 * given an edge, moves its value there by setting the width of its first grid column, with
 * negative edges clamped to 0.
 */
namespace Obtanix.ToolKit.Settings
{
    using System;
    using System.Windows;
    using System.Windows.Automation;

	using ToolKit.Tool.ParameterGroup;

    /// <summary>
    /// Interaction logic for CompositeTypeView.xaml
    /// </summary>
    public partial class CompositeTypeView : IValuePositioner
    {
        public event Action ValueAlignmentRequested;

        public CompositeTypeView()
        {
            InitializeComponent();
        }

        public int ValueComponentLeftEdge
        {
            set
            {
                var targetValueLeftEdge = Math.Max(0, value);
                _rootGrid.ColumnDefinitions[0].Width = new GridLength(targetValueLeftEdge);
            }
        }
        public int PreferredValueComponentLeftEdge
        {
            // The row's width minus the launch button and its left and right margins, rounded up;
            // e.g. 200 wide with a 30 button and margins of 2 and 2 gives 166.
            get { return (int)Math.Ceiling(ActualWidth - _launchButton.ActualWidth - _launchButton.Margin.Left - _launchButton.Margin.Right); }
        }
    }
}
