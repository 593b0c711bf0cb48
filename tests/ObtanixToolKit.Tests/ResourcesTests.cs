using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Resources.Extensions;
using Obtanix.ToolKit.Tool;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    /// <summary>
    /// Under Mono a ResourceManager over ToolKit.exe stops at the assembly's WPF ThemeInfo attribute (no
    /// PresentationFramework here), so the tests hand Properties.Resources a manager that reads the same embedded
    /// resources itself.
    /// </summary>
    internal sealed class ToolKitResources : ResourceManager
    {
        private readonly Hashtable _entries = new Hashtable();

        private ToolKitResources()
        {
            Assembly toolKit = typeof(TextRow).Assembly;
            using (var reader = new DeserializingResourceReader(toolKit.GetManifestResourceStream("Obtanix.ToolKit.Properties.Resources.resources")))
                foreach (DictionaryEntry entry in reader)
                    _entries[entry.Key] = entry.Value;
        }

        public override object GetObject(string name, CultureInfo culture) { return _entries[name]; }

        public static void Install()
        {
            ObtanixAutomation.Tests.Display.Ensure();
            FieldInfo field = typeof(TextRow).Assembly.GetType("Obtanix.ToolKit.Properties.Resources").GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic);
            if (field.GetValue(null) == null)
                field.SetValue(null, new ToolKitResources());
        }
    }

    public class ResourcesTests
    {
        [Fact]
        public void ATextRowIsBuiltWithTheToolKitsImages()
        {
            ToolKitResources.Install();
            Assert.NotNull(new TextRow());
            object keyIcon = typeof(TextRow).Assembly.GetType("Obtanix.ToolKit.Properties.Resources").GetProperty("KeyIcon", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Assert.IsType<System.Drawing.Icon>(keyIcon);
        }
    }
}
