using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ObdaFen.Common.Collections;
using ObdaFen.Common.Data;
using ObdaFen.Common.Enumerations;
using ObdaFen.Common.Events;
using ObdaFen.Common.Interfaces;
using Xunit;

namespace ObdaFenCommon.Tests
{
    public class CollectionsTests
    {
        // DataSourceFolder builds a WPF CollectionView, which Mono cannot load; this folder holds the same tree.
        private class TestFolder : IDataSourceFolder
        {
            private readonly List<object> mItems = new List<object>();
            private IDataSourceFolder mFolder;
            public event EventHandler<EventArgs> FolderChanged;
            public TestFolder(string name) { Name = name; }
            public string Name { get; }
            public IDataSourceFolder Folder { get { return mFolder; } set { mFolder = value; FolderChanged?.Invoke(this, EventArgs.Empty); } }
            public Predicate<object> Filter { get; set; }
            public bool IsExpanded { get; set; }
            public void Add(IDataSource source) { mItems.Add(source); source.Folder = this; }
            public void Add(TestFolder folder) { mItems.Add(folder); folder.Folder = this; }
            public void CollapseAll(bool includeSubfolders = true) { }
            public void ExpandAll(bool includeSubfolders = true) { }
            public IDataSource FindSource(string name) => GetDataSources(true).FirstOrDefault(s => s.ShortName == name || s.QualifiedName == name);
            public IEnumerable<IDataSource> GetDataSources(bool includeSubfolders) =>
                mItems.OfType<IDataSource>().Concat(includeSubfolders ? mItems.OfType<IDataSourceFolder>().SelectMany(f => f.GetDataSources(true)) : new IDataSource[0]).ToList();
            public IDataSourceFolder GetFolder(string name) => mItems.OfType<IDataSourceFolder>().FirstOrDefault(f => f.Name == name);
            public IEnumerator<object> GetEnumerator() => mItems.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        [Fact]
        public async System.Threading.Tasks.Task DataSourceJoinsAFolderAndTheDatabase()
        {
            var speed = new DataSource("Speed", true, DataSourceDataType.Double, null, new DataSourceAddress(0x100), new DataSourceAddress(0x200));
            Assert.Equal("Speed", speed.QualifiedName);
            Assert.Same(DataSourceSecurity.None, speed.ReadSecurity);

            var motor = new TestFolder("Motor");
            motor.Add(speed);
            var root = new TestFolder("connectiondata");
            Assert.Equal("Motor.Speed", speed.QualifiedName);

            // Moving the folder raises FolderChanged, and the source renames itself.
            root.Add(motor);
            Assert.Equal("connectiondata.Motor.Speed", speed.QualifiedName);
            Assert.Equal("Motor.Speed", speed.FullName);

            var database = new DataSourceDatabase(root);
            Assert.Same(speed, await database.FindSource("connectiondata.Motor.Speed"));
            Assert.Null(await database.FindSource("Torque"));
        }

        [Fact]
        public void EventGroupRaisesEdgesToTheQueueItControls()
        {
            var group = new ControllableEventGroup("Knock") { LogicalCondition = ControllableEventLogicalGroupCondition.All, RisingEdgeAction = ControllableEventAction.LogPostBufferEnable };
            var queue = new ObdaFen.Core.Collections.EventControllableQueue<double, double> { PreBufferSize = 2, EventGroup = group };
            var actions = new List<ControllableEventAction>();
            group.RisingEdge += (s, e) => { actions.Add(e.Action); if (e.Action == ControllableEventAction.LogPostBufferEnable) queue.SwitchToPostBuffer(); };
            group.EitherEdge += (s, e) => actions.Add(e.Action);

            queue.Enqueue(0, 1); queue.Enqueue(1, 2); queue.Enqueue(2, 3);
            group.Update(new[] { true, false });
            Assert.Empty(actions);
            group.Update(new[] { true, true });
            queue.Enqueue(3, 4);

            Assert.Equal(new[] { ControllableEventAction.LogPostBufferEnable, ControllableEventAction.None }, actions.ToArray());
            IEnumerable<KeyValuePair<double, double>> data;
            Assert.True(queue.GetData(out data));
            Assert.Equal(new[] { 2.0, 3, 4 }, data.Select(d => d.Value));
        }
    }
}
