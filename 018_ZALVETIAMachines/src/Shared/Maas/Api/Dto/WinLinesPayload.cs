using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// The winning combinations by kind: each combination's key (a line's index, or the win's
    /// amount for a scatter kind) with the positions it covers, each "line,reel".
    /// </summary>
    public class WinLinesPayload
    {
        public Dictionary<string, List<string>> WinLines { get; set; }

        public Dictionary<string, List<string>> ScatterPay { get; set; }

        public Dictionary<string, List<string>> AwardZoneScatterPay { get; set; }

        public Dictionary<string, List<string>> FreeSpinTrigger { get; set; }

        public Dictionary<string, List<string>> FreeSpinReTrigger { get; set; }

        public Dictionary<string, List<string>> ReSpinReTrigger { get; set; }

        public Dictionary<string, List<string>> WildCounter { get; set; }

        public Dictionary<string, List<string>> PrizeCounter { get; set; }

        public Dictionary<string, List<string>> MiniGameTrigger { get; set; }
    }
}
