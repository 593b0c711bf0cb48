using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

namespace ObtanixDataAccess.Tests
{
    public class WritingTests
    {
        [Fact]
        public void WritesRunOneAtATimeAndEachIsReportedFinishedOrFailed()
        {
            var scheduler = new ParameterWriteScheduler();
            var results = new List<string>();
            WriteFinishedDelegate first = null;

            scheduler.Schedule(finished => first = finished, ok => results.Add("first " + ok));
            scheduler.Schedule(finished => finished(true), ok => results.Add("second " + ok));
            Assert.Empty(results);
            Assert.Equal(1, scheduler.PendingCount);

            first(false);
            scheduler.Schedule(finished => { throw new InvalidOperationException(); }, ok => results.Add("third " + ok));
            Assert.Equal(new[] { "first False", "second True", "third False" }, results);
            Assert.False(scheduler.IsWriting);
        }

        [Fact]
        public void ParameterWriteKeepsTheWrittenValueOnlyWhenTheDeviceAccepted()
        {
            var descriptor = new ParameterDescriptor("Speed", new CommunicationProperties(1u), null, AccessType.ReadWrite, false,
                new IntegerDescriptor(2, false), null, null, null);
            var cache = new FakeCache(descriptor);
            var parameter = new BasicParameter(cache, descriptor, null);
            var outcomes = new List<bool>();
            int updates = 0;
            parameter.SubscribeValueUpdatedNoImmediateCallback(p => updates++);

            parameter.WriteValue(new TextValue("5"), ok => outcomes.Add(ok));
            Assert.True(parameter.IsWriting);
            Assert.Throws<InvalidOperationException>(() => cache.WriteValue(new TextValue("6"), null, 1));
            cache.FinishWrite(true);
            parameter.WriteValue(new TextValue("7"), ok => outcomes.Add(ok));
            cache.FinishWrite(false);

            Assert.Equal(new[] { true, false }, outcomes);
            Assert.Equal("5", parameter.TextValue.AsString());
            Assert.True(cache.HasChanges);
            Assert.Equal(1, updates);

            cache.ReadValueFinished(false, null);
            Assert.False(parameter.IsValued);
            Assert.Equal(2, updates);
        }

    }
}
