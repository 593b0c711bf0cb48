using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.ListView;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class ToolComponentTests
    {
        internal sealed class EventList : EventStatusParameter
        {
            public EventList(EventStatusDescriptor descriptor, params IStructure[] events) : base(null, descriptor)
            {
                Values.AddRange(events);
                IsInitialRead = false;
            }

            protected override void Command(EventStatusDescriptor.CommandDescriptor command, int eventId) { }
            protected override void BeginCommand(EventStatusDescriptor.CommandDescriptor command) { }
            protected override bool IsUpdating { get { return false; } }
            protected override void AbortReadRequest() { }
            protected override void BeginReadEventsState() { }
        }

        private sealed class ArrayCache : IArrayParameterValueCache
        {
            public ArrayCache(params string[] values) { TextValue = new TextValue(values); }
            public event Action<IUpdateValue> ValueUpdated { add { } remove { } }
            public event Action Changed { add { } remove { } }
            public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) { }
            public void UpdateValue(int priority) { }
            public DateTime ValueUpdatedTime { get; set; }
            public ISession Session { get { return null; } }
            public TextValue TextValue { get; private set; }
            public bool IsValued { get { return true; } }
            public bool IsWriting { get { return false; } }
            public bool IsReadRestricted { get { return false; } }
            public bool IsWriteRestricted { get { return false; } }
            public bool IsMultiParameterArray { get { return false; } }
            public bool HasChanges { get { return false; } }
            public void ClearChanges() { }
            public TextValue GetElementValue(uint index) { return TextValue.Elements[index]; }
            public void BeUnvalued() { }
            public void UpdateValue() { }
            public void AbortReadRequest() { }
            public void AbortWriteRequest() { }
            public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null) { }
            public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null) { }
        }

        private static EventStatusDescriptor.AttributeDescriptor Attribute(string name, IDataTypeDescriptor dataType)
        {
            return new EventStatusDescriptor.AttributeDescriptor { Name = name, DataTypeDescriptor = dataType };
        }

        private static IArrayParameter Breakpoints(bool monotonic, params string[] values)
        {
            var arrayType = new ArrayDescriptor(new IntegerDescriptor(16, true), values.Length) { IsMonotonicRestricted = monotonic };
            var descriptor = new ParameterDescriptor("Breakpoints", null, 1u, AccessType.ReadWrite, false, arrayType, null, null, null);
            return new ArrayParameter(new ArrayCache(values), descriptor, null);
        }

        [Fact]
        public void AnEventListColumnReadsItsAttributeAndStaysInStepWithItsSavedSettings()
        {
            var value = Attribute("Value", new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single));
            var flags = Attribute("Flags", new BitVectorDescriptor(8, false, new[] { new ParameterName("Low"), new ParameterName("High") }));
            var descriptor = new EventStatusDescriptor(new List<EventStatusDescriptor.AttributeDescriptor>
                { Attribute("Id", new IntegerDescriptor(16, false)), value, flags });
            var events = new EventList(descriptor, new Structure(new[] { new TextValue("7"), new TextValue("1.5"), new TextValue("2") }));

            var settings = new EventStatusColumn(value);
            ViewColumn column = settings.ViewColumn;
            Assert.IsType<FloatViewColumn>(column);
            Assert.Equal("1.5", column.ExtractValue(events, events.Value[0]).AsString());

            settings.Visible = false;
            Assert.False(column.Visible);
            column.HeaderText = new LocalizedString("Reading");
            Assert.Equal("Reading", settings.HeaderText.ToString());

            column.Dispose();
            settings.Visible = true;
            Assert.False(column.Visible);

            ViewColumn bit = new EventStatusBitVectorColumn(flags, 1).ViewColumn;
            Assert.IsType<BooleanViewColumn>(bit);
            Assert.Equal("Flags:High", bit.ColumnName);
            Assert.Equal(bool.TrueString, bit.ExtractValue(events, events.Value[0]).AsString());
        }

        [Fact]
        public void PastedTextIsSplitIntoRecordsAndQuotedFields()
        {
            var text = "1\t\"a\tb\"\t\"say \"\"hi\"\"\"\n\"two\nlines\"\t\n";
            using (var reader = new DelimitedTextReader(new MemoryStream(Encoding.UTF8.GetBytes(text)), '\t'))
            {
                Assert.Equal(new[] { "1", "a\tb", "say \"hi\"" }, reader.GetDelimitedStrings());
                Assert.Equal(new[] { "two" + Environment.NewLine + "lines", "" }, reader.GetDelimitedStrings());
                Assert.Null(reader.GetDelimitedStrings());
            }
            using (var reader = new DelimitedTextReader(new MemoryStream(Encoding.UTF8.GetBytes("\"open,1")), ','))
            {
                Assert.Throws<DelimitedTextReaderException>(() => reader.GetDelimitedStrings());
            }
        }

        [Fact]
        public void AMonotonicArrayAcceptsOnlyValuesBetweenItsNeighboursAndLooksUpTheBracketingBreakpoint()
        {
            IArrayParameter monotonic = Breakpoints(true, "10", "20", "30");
            Assert.True(monotonic.IsValidValue(1, new TextValue("25")));
            Assert.False(monotonic.IsValidValue(1, new TextValue("35")));
            Assert.False(monotonic.IsValidValue(0, new TextValue("x")));
            Assert.True(Breakpoints(false, "10", "20", "30").IsValidValue(1, new TextValue("35")));

            Assert.Equal(2, monotonic.AscendingLookup(new TextValue("25"), true));
            Assert.Equal(1, monotonic.AscendingLookup(new TextValue("5"), true));
            Assert.Equal(2, monotonic.AscendingLookup(new TextValue("99"), true));
            Assert.Equal(0, monotonic.AscendingLookup(new TextValue("5"), false));
            Assert.Equal(3, monotonic.AscendingLookup(new TextValue("99"), false));
        }

        [Fact]
        public void ComponentsAcceptOnlyParametersOfTheirDataType()
        {
            Func<IParameterDescriptor, bool> filter = new ToggleButtonDescriptor(new ToolParameterName("Run")).CompatibleDescriptorFilter;
            var boolean = new ParameterDescriptor("Run", null, 1u, AccessType.ReadWrite, false, new BooleanDescriptor(8), null, null, null);
            var number = new ParameterDescriptor("Speed", null, 1u, AccessType.ReadWrite, false, new IntegerDescriptor(16, true), null, null, null);

            Assert.True(filter(boolean));
            Assert.False(filter(number));
            Assert.False(filter(new EventStatusDescriptor(new List<EventStatusDescriptor.AttributeDescriptor>())));
        }

        private sealed class Setting : INotifyPropertyChanged
        {
            private int _level;
            public int Level { get { return _level; } set { _level = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Level")); } }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        private sealed class Field
        {
            private int _level;
            public bool Refuses;
            public int Level { get { return _level; } set { if (Refuses) throw new InvalidOperationException(); _level = value; LevelChanged?.Invoke(this, EventArgs.Empty); } }
            public event EventHandler LevelChanged;
        }

        [Fact]
        public void ABindingStillCarriesChangesAfterTheTargetRefusedOne()
        {
            var source = new Setting();
            var target = new Field();
            using (new Binding("Level", target, source))
            {
                target.Refuses = true;
                Assert.ThrowsAny<Exception>(() => source.Level = 3);
                target.Refuses = false;

                target.Level = 5;
                Assert.Equal(5, source.Level);
                source.Level = 7;
                Assert.Equal(7, target.Level);
            }
        }
    }
}
