/*
 * Converts the communal jackpots' bonus message into its model. ConvertObject makes a new model
 * and fills it through Map. Map replaces the target's bonuses with a copy of the message's
 * dictionary, so later changes to the message's dictionary don't reach the model.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus
{
    /// <summary>
    /// The start answer's communal jackpots' bonus as the model keeps it.
    /// </summary>
    public class SocialJackpotBonusProvider : ISocialJackpotBonusConvertor
    {
        public CommunalJackpotsBonusModel ConvertObject(CommunalJackpotsBonusMessage obj)
        {
            var model = new CommunalJackpotsBonusModel();
            Map(obj, model);
            return model;
        }

        public void Map(CommunalJackpotsBonusMessage source, CommunalJackpotsBonusModel target)
        {
            // A null message, or a message with null bonuses, leaves an empty dictionary rather
            // than null.
            target.Bonuses = new Dictionary<string, long>(source?.Bonuses ?? new Dictionary<string, long>());
        }
    }
}
