/*
 * Works out one named jackpot's displayed value as the current bet times that jackpot's value from
 * the start-game response. The jackpot type is mapped to an id through config, and the jackpot
 * with that id is then found in the start-game jackpot feature.
 */
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model.Features;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Core.Conditions;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Jackpots
{
    public class Slot421JackpotElementDataCalculator : IJackpotElementDataCalculator
    {
        private readonly IStartGameResponseProvider _defaultStartGameResponseProvider;
        private readonly IJackpotTypeToIdMappingConfig _toIdMappingConfig;
        private readonly ISlot421BetProvider _betProvider;
        

        /// <summary>
        /// The named jackpot this calculator serves; it is fixed per instance.
        /// </summary>
        public NamedJackpot Type { get; }

        public Slot421JackpotElementDataCalculator(
            IStartGameResponseProvider defaultStartGameResponseProvider,
            IJackpotTypeToIdMappingConfig toIdMappingConfig,
            ISlot421BetProvider betProvider,
            NamedJackpot type,
            IConditionProvider conditionProvider)
        {
            _defaultStartGameResponseProvider = defaultStartGameResponseProvider;
            _betProvider = betProvider;
            _toIdMappingConfig = toIdMappingConfig;
            Type = type;
            conditionProvider.GetCondition<ICondition>("IsFreeSpinsEnd");
        }
        public JackpotItemData GetData()
        {
            // The type must have an entry in the mapping config for GetData to continue.
            var jackpotId = _toIdMappingConfig.TypeToIdMapping[Type];
            // First throws InvalidOperationException if no jackpot in the start-game feature has
            // the mapped id.
            var communalMultiplier = _defaultStartGameResponseProvider.Current.GetJackpotFeature()
                                        .Jackpots
                                        .First(j => j.Id == jackpotId)
                                        .Value;
            // The value scales with the bet read at call time, so a bet of 100 and a jackpot value
            // of 50 give 5000.
            var data = new JackpotItemData(_betProvider.GetBetValue() * communalMultiplier);
            return data;
        }
    }
}
