/*
 * Builds boost state from an EnergyBoostResponse: the current boost type, the current capacity as
 * a duration, and one EnergyBoostMultiplierInfo for each user multiplier, keyed by its boost type
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Common.UI.Model.BoostMode.Model;
using Slots.Common.API.Model.BoostMode;

namespace ZALVETIA.Common.Model.BoostMode.Model
{
    /// <summary>
    /// Data for boost timer
    /// </summary>
    public class EnergyBoostInfo
    {
        public Dictionary<int, EnergyBoostMultiplierInfo> EnergyBoosts { get; } = new Dictionary<int, EnergyBoostMultiplierInfo>();
        public EnergyBoostType BoostType { get; }
        public TimeSpan Duration { get; set; }

        public EnergyBoostInfo(EnergyBoostResponse boostInfo)
        {
            BoostType = (EnergyBoostType)boostInfo.CurrentBoostTypeId;
            // CurrentCapacity is read as milliseconds, so 90000 gives 1.5 minutes; each
            // multiplier's capacity, by contrast, is read as hours.
            Duration = TimeSpan.FromMilliseconds(boostInfo.CurrentCapacity);

            // Entries are added in ascending id order, and Add throws ArgumentException if two
            // multipliers share a BoostTypeId.
            foreach (var userMultiplier in boostInfo.UserMultipliers.OrderBy(x => x.BoostTypeId).ToArray())
            {
                EnergyBoosts.Add(userMultiplier.BoostTypeId, new EnergyBoostMultiplierInfo(userMultiplier));
            }
        }
    }
}
