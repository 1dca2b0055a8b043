using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using Slots.Common.API.Model.Machine.Jackpot;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider
{
    /// <summary>
    /// The values of the jackpot features a MAAS machine's responses carry: the JACKPOTS feature (a
    /// jackpot message with each of the machine's jackpots' id and value, its multiplier of the bet) and the
    /// PERSONAL_JACKPOTS_PRIZE_POOLS feature (the prize pools). An answer without them gives a feature with no values.
    /// </summary>
    public class JackpotFeatureProvider
    {
        public List<object> ConvertJackpotToFeature(MaasJackpots jackpots)
        {
            if (jackpots == null)
            {
                return new List<object>();
            }

            return new List<object>
            {
                new JackpotMessage
                {
                    Jackpots = jackpots.Jackpots.Select(jackpot => new JackpotItemMessage
                    {
                        Id = int.Parse(jackpot.Key, System.Globalization.CultureInfo.InvariantCulture),
                        Value = jackpot.Value,
                    }).ToList()
                }
            };
        }

        public List<object> ConvertPersonalJackpotPrizePoolsToFeature(PrizePoolsModel prizePools)
        {
            return prizePools == null ? new List<object>() : new List<object> { prizePools };
        }
    }
}
