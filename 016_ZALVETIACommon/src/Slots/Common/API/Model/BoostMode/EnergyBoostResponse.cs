using System.Collections.Generic;

namespace Slots.Common.API.Model.BoostMode
{
    /// <summary>
    /// The user's energy boost as the server reports it: the boost running and what is left of it
    /// (milliseconds), and the multipliers each boost type gives.
    /// </summary>
    public class EnergyBoostResponse
    {
        public int CurrentBoostTypeId { get; set; }

        public long CurrentCapacity { get; set; }

        public IList<EnergyBoostMultiplierResponse> UserMultipliers { get; set; } = new List<EnergyBoostMultiplierResponse>();
    }

    /// <summary>
    /// What one boost type gives: its multiplier for a time (Capacity, in hours).
    /// </summary>
    public class EnergyBoostMultiplierResponse
    {
        public int BoostTypeId { get; set; }

        public int AssetId { get; set; }

        public double Capacity { get; set; }

        public int Multiplier { get; set; }

        public string TimeUnits { get; set; }
    }

    /// <summary>
    /// A boost a benefit gives: its type and how long it lasts.
    /// </summary>
    public class BoostDuration
    {
        public int BoostDurationId { get; set; }

        public int Duration { get; set; }
    }
}
