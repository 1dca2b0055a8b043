/*
 * Registers two conditions under one key and checks which one lookup returns, and what an unknown
 * key does.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Common;

namespace Machines.Tests
{
    public class ConditionTests
    {
        [Fact]
        public void ConditionsStandByKeyAndTheLastRegisteredWins()
        {
            var provider = new ConditionProvider();
            provider.RegisterCondition("free", new ValueCondition(false));
            // A second registration under the same key replaces the first instead of failing.
            provider.RegisterCondition("free", new ValueCondition(true));

            Assert.True(provider.GetCondition<ICondition>("free").IsSatisfied());
            // An unknown key throws rather than returning null.
            Assert.Throws<KeyNotFoundException>(() => provider.GetCondition<ICondition>("none"));
        }
    }
}
