using System.Linq;
using Slots.Common.API.Model.SocialJackpot;
using ZALVETIA.Machines.Core.ReelNetAPI.Model.Features;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Logic;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Data
{
    /// <summary>
    /// A MAAS machine's social jackpots' amounts: each the multiplier the start's jackpots give its id (the machine's
    /// type-to-id mapping, the answers' Multiplier, as 421's calculator reads it) times the bet, the social jackpot's
    /// bet logic's where the machine registers one (the average bet its free spins or wheel keep), else the current one;
    /// a jackpot the start or the mapping lacks has none (0).
    /// </summary>
    public class MaasSocialJackpotDataProvider : ISocialJackpotDataProvider
    {
        private readonly IStartGameResponseProvider _startGameResponseProvider;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMapping;
        private readonly GameFeatureManager _betManager;
        private readonly ISocialJackpotMaxBetLogicProvider _betLogic;

        public MaasSocialJackpotDataProvider(IStartGameResponseProvider startGameResponseProvider, IJackpotTypeToIdMappingConfig typeToIdMapping,
            GameFeatureManager betManager, ISocialJackpotMaxBetLogicProvider betLogic = null)
        {
            _startGameResponseProvider = startGameResponseProvider;
            _typeToIdMapping = typeToIdMapping;
            _betManager = betManager;
            _betLogic = betLogic;
        }

        public long GetValue(NamedJackpot jackpot)
        {
            if (!_typeToIdMapping.TypeToIdMapping.TryGetValue(jackpot, out var id))
            {
                return 0;
            }

            var multiplier = _startGameResponseProvider.Current.GetJackpotFeature().Jackpots.FirstOrDefault(j => j.Id == id)?.Value ?? 0;
            return multiplier * (_betLogic?.GetBet(_betManager.FeatureValue) ?? _betManager.FeatureValue);
        }
    }
}
