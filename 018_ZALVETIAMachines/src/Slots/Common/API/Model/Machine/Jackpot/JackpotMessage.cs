using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine.Jackpot
{
    /// <summary>
    /// The jackpots a start-game response carries as its JACKPOTS feature.
    /// </summary>
    public class JackpotMessage
    {
        public List<JackpotItemMessage> Jackpots { get; set; }
    }
}
