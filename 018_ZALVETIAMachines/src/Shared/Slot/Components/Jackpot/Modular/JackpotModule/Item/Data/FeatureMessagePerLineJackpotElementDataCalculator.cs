/*
 * Works out one jackpot's amount from the current start response. The jackpot's type is looked up
 * as a server id, that id's multiplier is taken from the JACKPOTS feature, and the result is the
 * bet manager's feature value times the lines count times the multiplier. The type and lines count
 * are fixed when the object is built, while each GetData call reads the response and the bet
 * again.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI.Model.Features;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Item.Data
{
    /// <summary>
    /// A jackpot's amount from the start's JACKPOTS feature message: its multiplier (found by the jackpot's id) times the
    /// bet per line times the machine's fixed lines count.
    /// </summary>
    public class FeatureMessagePerLineJackpotElementDataCalculator : IJackpotElementDataCalculator
    {
        private readonly IStartGameResponseProvider _startGameResponseProvider;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMapping;
        private readonly IBetManagerProvider _betManagerProvider;
        /// <summary>
        /// Fixed for this instance; every amount is scaled by it.
        /// </summary>
        private readonly int _linesCount;

        public NamedJackpot Type { get; }

        public FeatureMessagePerLineJackpotElementDataCalculator(IStartGameResponseProvider startGameResponseProvider,
            IJackpotTypeToIdMappingConfig typeToIdMapping, IBetManagerProvider betManagerProvider, NamedJackpot type, int linesCount)
        {
            _startGameResponseProvider = startGameResponseProvider;
            _typeToIdMapping = typeToIdMapping;
            _betManagerProvider = betManagerProvider;
            Type = type;
            _linesCount = linesCount;
        }

        public JackpotItemData GetData()
        {
            // The indexer throws KeyNotFoundException for a type missing from the mapping;
            // StartGameJackpotElementDataCalculator returns 0 instead.
            var id = _typeToIdMapping.TypeToIdMapping[Type];
            // When no entry has this id, the multiplier and so the amount are 0.
            var multiplier = _startGameResponseProvider.Current.GetJackpotFeature().Jackpots.FirstOrDefault(j => j.Id == id)?.Value ?? 0;
            // For example, a feature value of 2, 20 lines and a multiplier of 50 give 2 * 20 * 50
            // = 2000; the cast makes the bet a long before it is multiplied.
            return new JackpotItemData((long)_betManagerProvider.BetManager.FeatureValue * _linesCount * multiplier);
        }
    }
}
