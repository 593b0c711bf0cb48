// Stand-in for the SciChart WPF chart renderer (SciChart.Charting, .Themes, .Visuals): only the members the callers use; it draws nothing.
using System.Collections.Generic;
using System.Windows.Media;

namespace SciChart.Charting.Visuals
{
    /// <summary>The chart surface the views place for each chart view model; here an empty control.</summary>
    public class SciChartSurface : System.Windows.Controls.Control
    {
        public static string RuntimeLicenseKey { get; private set; }

        public static void SetRuntimeLicenseKey(string key)
        {
            RuntimeLicenseKey = key;
        }
    }
}

namespace SciChart.Charting.Themes
{
    public interface IThemeProvider
    {
        Brush GridBackgroundBrush { get; set; }
        Brush TickTextBrush { get; set; }
        Brush SciChartBackground { get; set; }
        Brush DefaultTextAnnotationForeground { get; set; }
    }

    public static class ThemeManager
    {
        private class ThemeProvider : IThemeProvider
        {
            public Brush GridBackgroundBrush { get; set; }
            public Brush TickTextBrush { get; set; }
            public Brush SciChartBackground { get; set; }
            public Brush DefaultTextAnnotationForeground { get; set; }
        }

        private static readonly Dictionary<string, IThemeProvider> mThemes = new Dictionary<string, IThemeProvider>();

        public static IThemeProvider GetThemeProvider(string themeName)
        {
            if (!mThemes.TryGetValue(themeName, out IThemeProvider provider))
            {
                provider = new ThemeProvider();
                mThemes[themeName] = provider;
            }
            return provider;
        }
    }
}
