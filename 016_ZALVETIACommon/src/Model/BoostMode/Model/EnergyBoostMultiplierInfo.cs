/*
 * Copies one EnergyBoostMultiplierResponse into read-only values, casting the boost type id to
 * EnergyBoostType and turning the capacity into a duration.
 */
using System;
using ZALVETIA.Common.UI.Model.BoostMode.Model;
using Slots.Common.API.Model.BoostMode;

namespace ZALVETIA.Common.Model.BoostMode.Model
{
    /// <summary>
    /// Data for boost timer energy boost state
    /// </summary>
    public class EnergyBoostMultiplierInfo
    {
        public int AssetId { get; }
        public EnergyBoostType BoostType { get; }
        public TimeSpan Duration { get; }
        public int Multiplier { get; }
        public string TimeUnits { get; }

        public EnergyBoostMultiplierInfo(EnergyBoostMultiplierResponse userMultiplier)
        {
            AssetId = userMultiplier.AssetId;
            BoostType = (EnergyBoostType)userMultiplier.BoostTypeId;
            // Capacity is read as hours, so 2 gives a two-hour TimeSpan; TimeUnits is kept as text
            // and does not affect this conversion.
            Duration = TimeSpan.FromHours(userMultiplier.Capacity);
            Multiplier = userMultiplier.Multiplier;
            TimeUnits = userMultiplier.TimeUnits;
        }
    }
}
