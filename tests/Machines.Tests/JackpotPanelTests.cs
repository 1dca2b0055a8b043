using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common;
using ZALVETIA.Machines.Core.Conditions;
using ConditionProvider = ZALVETIA.Machines.Shared.Slot.Common.ConditionProvider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Slot.Slot421.Jackpots;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.StartGame;

namespace Machines.Tests
{
    /// <summary>A MAAS machine's jackpot panel: each jackpot's amount is the bet times the multiplier the start gives its id.</summary>
    public class JackpotPanelTests
    {
        [Fact]
        public void Slot421sPanelShowsEachJackpotAsTheBetTimesTheStartsMultiplierOfItsId()
        {
            var start = new Slot421StartGameResponseProvider(new GameSession(), new JackpotFeatureProvider()).ConvertObject(new Slot421MaasStartGameModel
            {
                Bets = new List<long> { 100, 200 },
                LastBet = 200,
                Jackpots = new MaasJackpots { Jackpots = { ["5"] = 50, ["2"] = 1000 } },
            });
            var starts = new DefaultStartGameResponseProvider();
            starts.PushNext(start, null);
            var ids = new JackpotTypeToIdMappingConfig { TypeToIdMapping = new Dictionary<NamedJackpot, int> { [NamedJackpot.Mini] = 5, [NamedJackpot.Grand] = 2 } };
            IConditionProvider conditions = new ConditionProvider();
            conditions.RegisterCondition("IsFreeSpinsEnd", new FuncCondition(() => false));
            var panel = new JackpotPanelDataProvider(new[] { NamedJackpot.Mini, NamedJackpot.Grand }
                .Select(type => new Slot421JackpotElementDataCalculator(starts, ids, new Bet(), type, conditions)));

            Assert.Equal(200 * 50, panel.GetDataForType(NamedJackpot.Mini).Amount);
            Assert.Equal(200 * 1000, panel.GetDataForType(NamedJackpot.Grand).Amount);
        }

        private sealed class Bet : ISlot421BetProvider
        {
            public event Action<long> OnBetChanged;

            public long GetBetValue() => 200;
        }
    }
}
