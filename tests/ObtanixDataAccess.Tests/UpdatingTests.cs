using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Updating;
using Xunit;

namespace ObtanixDataAccess.Tests
{
    public class UpdatingTests
    {
        private sealed class FakeValue : IUpdateValue
        {
            public readonly List<int> Reads = new List<int>();
            public event Action<IUpdateValue> ValueUpdated;
            public DateTime ValueUpdatedTime { get; set; }
            public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) { ValueUpdated += valueUpdated; }
            public void UpdateValue(int priority) { Reads.Add(priority); }
            public void Answer() { ValueUpdated?.Invoke(this); }
        }

        [Fact]
        public void ParameterJoinsPollingGroupAndIsReadOncePerRoundUntilRemoved()
        {
            var group = new ParameterPollingGroup(null, null, 100, false);
            var value = new FakeValue();
            group.Add(value, "view");

            group.UpdateParameters();
            group.UpdateParameters();
            Assert.Equal(new[] { 100 }, value.Reads);

            value.Answer();
            group.UpdateParameters();
            Assert.Equal(2, value.Reads.Count);

            for (int round = 0; round <= ParameterPollingGroup.MaximumSkippedRounds; round++) group.UpdateParameters();
            Assert.Equal(3, value.Reads.Count);

            value.Answer();
            group.Remove(value, "view");
            group.UpdateParameters();
            Assert.Equal(3, value.Reads.Count);
        }

        [Fact]
        public void RoundEndsWhenEveryRegisteredParameterAnsweredAndLastUserRemovesIt()
        {
            int rounds = 0;
            var group = new UpdateGroup(250, g => rounds++);
            var shared = new FakeValue();
            var other = new FakeValue();
            group.Add(shared, "first");
            group.Add(shared, "second");
            group.Add(other, "first");

            group.UpdateParameters();
            Assert.Single(shared.Reads);
            shared.Answer();
            Assert.Equal(0, rounds);
            other.Answer();
            Assert.Equal(1, rounds);

            group.Remove(shared, "first");
            group.UpdateParameters();
            Assert.Equal(2, shared.Reads.Count);
            shared.Answer();
            other.Answer();

            group.Remove(shared, "second");
            group.UpdateParameters();
            Assert.Equal(2, shared.Reads.Count);
            Assert.Single(group.Parameters);
        }
    }
}
