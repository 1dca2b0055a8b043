using System.Linq;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;

namespace ZALVETIA.Machines.Shared.Popups.PersonalJackpot.Mapping
{
    /// <summary>
    /// A personal jackpot's popup type: the name of the jackpot that the machine's integration mapping gives the id,
    /// in lower case (mini, major...); an id the mapping does not hold has none.
    /// </summary>
    public class DefaultPersonalJackpotPopupTypeMapping : IJackpotPopupTypeMapping
    {
        private readonly IJackpotTypeToIntegrationMappingConfig _integrationMapping;

        public DefaultPersonalJackpotPopupTypeMapping(IJackpotTypeToIntegrationMappingConfig integrationMapping)
        {
            _integrationMapping = integrationMapping;
        }

        public string GetType(int jackpotId)
        {
            var jackpot = _integrationMapping.TypeToIdMapping.Where(p => p.Value == jackpotId).Select(p => p.Key.ToString()).FirstOrDefault();
            return jackpot?.ToLowerInvariant();
        }
    }
}
