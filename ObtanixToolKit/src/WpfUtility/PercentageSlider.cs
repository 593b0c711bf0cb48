using System.Windows.Controls;

namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// A slider over a percentage, 0 to 100.
    /// </summary>
    public class PercentageSlider : Slider
    {
        public PercentageSlider()
        {
            Minimum = 0;
            Maximum = 100;
            SmallChange = 1;
            LargeChange = 10;
        }
    }
}
