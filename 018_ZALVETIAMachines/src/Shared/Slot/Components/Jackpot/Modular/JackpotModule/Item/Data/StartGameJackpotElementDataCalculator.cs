using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI.Model.Features;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Item.Data
{
    /// <summary>
    /// A jackpot's amount from the start's JACKPOTS feature message: the multiplier it gives the jackpot's id (the machine's
    /// type-to-id mapping) times the current bet, as 421's calculator reads it; a jackpot the start or the mapping lacks has
    /// none (0). The local statistics' and the slot data's sources (414's and 424's fixed jackpots) take their amounts so.
    /// </summary>
    public class StartGameJackpotElementDataCalculator : IJackpotElementDataCalculator
    {
        private readonly IStartGameResponseProvider _startGameResponseProvider;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMapping;
        private readonly GameFeatureManager _betManager;

        public StartGameJackpotElementDataCalculator(NamedJackpot type, IStartGameResponseProvider startGameResponseProvider,
            IJackpotTypeToIdMappingConfig typeToIdMapping, GameFeatureManager betManager)
        {
            Type = type;
            _startGameResponseProvider = startGameResponseProvider;
            _typeToIdMapping = typeToIdMapping;
            _betManager = betManager;
        }

        public NamedJackpot Type { get; }

        public JackpotItemData GetData()
        {
            if (!_typeToIdMapping.TypeToIdMapping.TryGetValue(Type, out var id))
            {
                return new JackpotItemData(0);
            }

            var multiplier = _startGameResponseProvider.Current.GetJackpotFeature().Jackpots.FirstOrDefault(j => j.Id == id)?.Value ?? 0;
            return new JackpotItemData(multiplier * _betManager.FeatureValue);
        }
    }
}
