using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Structure;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.Utility;
using ObtanixSettings.Tests;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    // Page controls made as the Components panel makes them and shown with the parameters of a document.
    public class PageControlsTests
    {
        private static readonly SidDocument Sid = Sids.Build("5418-1234",
            "<DataItem Name=\"Pump\" Handle=\"1\" Access=\"ReadWrite\"><Boolean Size=\"8\"/><InitialValue>true</InitialValue></DataItem>" +
            "<DataItem Name=\"Curve\" Handle=\"2\" Access=\"ReadWrite\"><Array Size=\"3\"><Integer Size=\"8\" IsSigned=\"false\"/></Array><InitialValue>1 2 3</InitialValue></DataItem>" +
            "<Function Name=\"Reset\" InvokeValue=\"1\"><InvokeDataItem Name=\"ResetInvoke\" Handle=\"10\" Access=\"ReadWrite\"><Integer Size=\"32\" IsSigned=\"false\"/></InvokeDataItem></Function>" +
            "<Structure Name=\"PidType\"><Field Name=\"Gain\"><Integer Size=\"8\" IsSigned=\"false\"/></Field><Field Name=\"Limit\"><Integer Size=\"16\" IsSigned=\"false\"/></Field>" +
            "<Field Name=\"Trim\"><Integer Size=\"8\" IsSigned=\"true\"/></Field></Structure>" +
            "<StructureItem Name=\"Pid\" Structure=\"PidType\" Access=\"ReadWrite\"><CommunicationProperties><Servlink Handle=\"7\"/></CommunicationProperties><InitialValue>0 0 0</InitialValue></StructureItem>");

        /// <summary>
        /// A device whose items are read from the bytes of the Pid record (Gain 9, Limit 1200, Trim 5), each with its own data
        /// type, as a protocol reads an item's handle.
        /// </summary>
        private sealed class RecordDevice : IParameterBuilder
        {
            private static TextValue Read(IDataTypeDescriptor type) { return type.ReadValueFromStream(new MemoryDataStream(new byte[] { 9, 0x04, 0xB0, 5 }, false, false)); }

            public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            {
                var cache = new DeviceCache(session, descriptor) { DeviceValue = Read(descriptor.DataTypeDescriptor) };
                cache.UpdateValue(0);
                return new BasicParameter(cache, descriptor, paramDocument);
            }

            public StructureParameter StructureParameter(StructureParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
            {
                TextValue record = Read(descriptor.DataType);
                return Obtanix.Settings.ParameterBuilder.CreateStructureParameter(descriptor,
                    descriptor.FieldParameterDescriptors.ToDictionary(field => field, field => record[((StructureFieldParameterDescriptor)field).Index]), paramDocument.ParameterWriteScheduler);
            }

            public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument) { return null; }
            public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session) { return null; }
            public bool IsCompatibleWithSession(ISession session) { return true; }
        }

        /// <summary>
        /// A parent that offers the trend service, as the main view does to the controls of its pages.
        /// </summary>
        private sealed class TrendingPanel : Panel, System.IServiceProvider, ITrendService
        {
            public readonly List<ParameterDescriptor> Trended = new List<ParameterDescriptor>();
            public object GetService(System.Type serviceType) { return serviceType == typeof(ITrendService) ? this : null; }
            public void Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label, LocalizedString units, LocalizedEnumeration localizedEnumeration) { Trended.Add(descriptor); }
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }

        // A page registers a control that is an IParameterDocumentUserRegistryUser with its registry (PageView.GetRegistryUser;
        // that method also names WPF's ElementHost, which Mono cannot load, so the step is taken here), then gives it the document.
        private static Control Show(IControlDescriptor descriptor, IParameterDocument document)
        {
            ToolKitResources.Install();
            Control control = descriptor.CreateControl(false, null, null);
            var registry = new ParameterDocumentUserRegistry();
            if (control is IParameterDocumentUserRegistryUser)
                ((IParameterDocumentUserRegistryUser)control).Register(registry, () => NullParameterPollingGroup.Singleton);
            registry.ParametersAvailable(document);
            return control;
        }

        [Fact]
        public void ACheckBoxRowOnAPageShowsItsParameter()
        {
            Control row = Show(new CheckBoxViewDescriptor(new ToolParameterName(null, new ParameterName("Pump"))), new SettingsFile(Sid));
            Assert.True(Descendants(row).OfType<CheckBox>().Single().Checked);
        }

        [Fact]
        public void AStructureFieldRowShowsItsOwnFieldOfTheRecord()
        {
            var application = new DesignedDeviceApplication(new DeviceName("Engine"), new SidDescription(Sid.Specification, Sid.Identifier.ToString()));
            var document = new ParameterDocument(application, new FakeSession(Sid), new RecordDevice(), null, new ChangeStatus());
            var name = new ToolParameterName(application.Name, new ParameterName("Pid.Limit"));
            Control row = Show(new TextRowDescriptor(name, (ParameterDescriptor)Sid.ParameterDescriptors[name.ParameterName], new DeviceApplications(application)), document);
            Assert.Contains("1200", Descendants(row).Select(control => control.Text));
            // The Gain field row refuses a value its u8 field cannot hold.
            Assert.False(document.Parameter(new ParameterName("Pid.Gain")).IsValidValue(new TextValue("300")));
            // Its range as the row's message and the status bar show it after their own "Range: ", as a plain u8 item's.
            Assert.Equal("0 to 255", document.Parameter(new ParameterName("Pid.Gain")).GetWriteConstraintString(null, CultureInfo.InvariantCulture));
            Assert.Equal("0 to 255", new ObtanixSettings.Tests.Device(Sid).Document.GetArrayParameter(new ParameterName("Curve")).GetWriteConstraintString(0, null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void TheComponentsTreeOffersTheSidsFunctionsAndStructures()
        {
            var toolDocument = new ToolDocument(Sid);
            var view = toolDocument.OnlineViews[0];
            var services = new ServiceContainer();
            services.AddService(typeof(PresentationFactory), new PresentationFactory(null));
            var leaves = new ParameterDescriptorTree(view.DeviceApplications[0].VisibleParameters).SelectMany(node => new[] { node }.Concat(node.Nodes)).OfType<ITreeNode>()
                .ToDictionary(node => ((Design.ParameterTree.TreeNode)node).Name);

            Assert.Equal(typeof(FunctionButtonDescriptor).ToString(), leaves["Reset"].CreateDefaultToolboxItem(toolDocument, view, services).TypeName);
            Assert.Equal(typeof(StructureControlDescriptor).ToString(), leaves["Pid"].CreateDefaultToolboxItem(toolDocument, view, services).TypeName);
        }

        // An array control made without a descriptor and never given units text takes its parameter's units.
        [Fact]
        public void AnArrayWithoutUnitsTextShowsItsParametersUnits()
        {
            ToolKitResources.Install();
            var sid = Sids.Build("5418-1234", "<DataItem Name=\"Curve\" Handle=\"2\" Access=\"ReadWrite\"><Array Size=\"3\"><Integer Size=\"8\" IsSigned=\"false\"/></Array>" +
                "<InitialValue>1 2 3</InitialValue><Units>rpm</Units></DataItem>");
            var array = new Array1D { ParameterName = new ParameterName("Curve") };
            array.ParametersAvailable(new SettingsFile(sid), NullParameterPollingGroup.Singleton);
            Assert.Contains(Descendants(array), control => control.Text.EndsWith("(rpm)"));
        }

        [Fact]
        public void APageAddedToAPageVisibilityConfigurationIsShownOrHiddenByTheParametersValue()
        {
            var pump = (ParameterDescriptor)Sid.ParameterDescriptors[new ParameterName("Pump")];
            Page first = new Page("First"), second = new Page("Second");
            var configuration = new PagesVisibilityConfiguration(pump, new ToolParameterName(null, pump.Name), first);
            var hiddenWhenOff = new PageVisibilityMap(pump);
            hiddenWhenOff.ValueMap["False"] = false;
            configuration.AddOrReplacePageVisibilityMap(second, hiddenWhenOff);
            Assert.False(configuration.GetValuedPageVisibilities("False")[second.Guid]);
            Assert.True(configuration.GetValuedPageVisibilities("True")[second.Guid]);
        }

        [Fact]
        public void AnLedRowsAddToTrendBeforeADeviceIsConnectedDoesNothing()
        {
            ToolKitResources.Install();
            var row = new LedRow();
            var page = new TrendingPanel();
            page.Controls.Add(row);
            ContextMenu menu = Descendants(row).Select(control => control.ContextMenu).First(contextMenu => contextMenu != null);
            menu.MenuItems[0].PerformClick();
            Assert.Empty(page.Trended);
        }

        [Fact]
        public void AnArrayElementOutsideTheElementsRangeIsRefused()
        {
            IArrayParameter curve = new ObtanixSettings.Tests.Device(Sid).Document.GetArrayParameter(new ParameterName("Curve"));
            Assert.True(curve.IsValidValue(0, new TextValue("255")));
            Assert.False(curve.IsValidValue(0, new TextValue("300")));
        }
    }
}
