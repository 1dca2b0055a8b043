/*
 * Turns a route's combinations into engine win lines. Map clears the target and fills it from the
 * injected builder, which GetWinLinesBuilder drives through the payload kinds in a fixed order. A
 * subclass overrides that method to add other kinds, such as wild or prize counters.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Shared.Maas.Providers
{
    /// <summary>
    /// A route's combinations as win lines: the lines, then the scatters' and the free spins'
    /// triggers. A machine with other kinds overrides GetWinLinesBuilder.
    /// </summary>
    public class WinLinesProvider : IProvider<Combinations, List<Line>>
    {
        /// <summary>
        /// One builder serves every call of this provider, so each build starts with ClearWinLines.
        /// </summary>
        protected readonly IWinLinesBuilder WinLinesBuilder;

        public WinLinesProvider(IWinLinesBuilder winLinesBuilder)
        {
            WinLinesBuilder = winLinesBuilder;
        }

        public List<Line> ConvertObject(Combinations obj)
        {
            var lines = new List<Line>();
            Map(obj, lines);
            return lines;
        }

        public void Map(Combinations source, List<Line> target)
        {
            target.Clear();
            // With no combinations or no payload, the target is left empty.
            if (source?.Payload != null)
            {
                target.AddRange(GetWinLinesBuilder(source.Payload, source.ReelCount));
            }
        }

        protected virtual List<Line> GetWinLinesBuilder(WinLinesPayload payload, int reelCount)
        {
            // Lines come out as win lines, then scatter pays, free spin triggers and retriggers. A
            // null kind adds nothing.
            return WinLinesBuilder.ClearWinLines()
                .AddWinLines(payload.WinLines, reelCount)
                .AddScatterPay(payload.ScatterPay, reelCount)
                .AddFreeSpinTrigger(payload.FreeSpinTrigger, reelCount)
                .AddFreeSpinReTrigger(payload.FreeSpinReTrigger, reelCount)
                .Build();
        }
    }
}
