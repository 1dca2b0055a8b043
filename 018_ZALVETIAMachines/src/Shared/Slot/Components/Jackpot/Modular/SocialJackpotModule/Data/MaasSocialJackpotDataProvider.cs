using System.Linq;
using Slots.Common.API.Model.SocialJackpot;
using ZALVETIA.Machines.Core.ReelNetAPI.Model.Features;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Data
{
    /// <summary>
    /// A MAAS machine's social jackpots' pools: each as the start's jackpots give the value of its id (the machine's
    /// type-to-id mapping); a jackpot the start or the mapping lacks has none (0).
    /// </summary>
    public class MaasSocialJackpotDataProvider : ISocialJackpotDataProvider
    {
        private readonly IStartGameResponseProvider _startGameResponseProvider;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMapping;

        public MaasSocialJackpotDataProvider(IStartGameResponseProvider startGameResponseProvider, IJackpotTypeToIdMappingConfig typeToIdMapping)
        {
            _startGameResponseProvider = startGameResponseProvider;
            _typeToIdMapping = typeToIdMapping;
        }

        public long GetValue(NamedJackpot jackpot)
        {
            if (!_typeToIdMapping.TypeToIdMapping.TryGetValue(jackpot, out var id))
            {
                return 0;
            }

            return _startGameResponseProvider.Current.GetJackpotFeature().Jackpots.FirstOrDefault(j => j.Id == id)?.Value ?? 0;
        }
    }
}
