using System.Linq;
using Slots.Common.API.Model.Machine;
using Slots.Common.API.Model.Machine.Jackpot;

namespace ZALVETIA.Machines.Core.ReelNetAPI.Model.Features
{
    /// <summary>The jackpots a start's last spin carries in its JACKPOTS feature (each jackpot's id and value).</summary>
    public static class JackpotFeatureExtensions
    {
        public const string JackpotsFeatureType = "JACKPOTS";

        /// <summary>The start's jackpot message; one with no jackpots where the start carries none.</summary>
        public static JackpotMessage GetJackpotFeature(this StartGameResponse response)
        {
            return response?.lastSpinResult?.features?
                       .Where(f => f.TriggerType == JackpotsFeatureType)
                       .SelectMany(f => f.Values ?? new System.Collections.Generic.List<object>())
                       .OfType<JackpotMessage>()
                       .FirstOrDefault()
                   ?? new JackpotMessage { Jackpots = new System.Collections.Generic.List<JackpotItemMessage>() };
        }
    }
}
