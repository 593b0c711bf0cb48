// Stand-in for the generated resources the Automation files read; ToolKit.ico is a blank placeholder.
namespace Obtanix.Automation.Properties
{
    internal static class Resources
    {
        internal static System.Drawing.Icon ToolKit
        {
            get { return new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("Obtanix.Automation.Properties.ToolKit.ico")); }
        }
    }
}
