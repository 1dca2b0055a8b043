/*
 * Produces the Slot417 list of win lines by running a win-lines payload through the injected
 * builder. The builder is cleared first, each payload section is then added with the reel count,
 * and Build returns the resulting Line list.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Providers.WinLines
{
    using System.Collections.Generic;
    using ZALVETIA.Machines.Core.ReelNetAPI.Model;
    using ZALVETIA.Machines.Shared.Maas.Api.Dto;
    using ZALVETIA.Machines.Shared.Maas.Providers;
    using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

    public class Slot417WinLinesProvider : WinLinesProvider
    {
        public Slot417WinLinesProvider(IWinLinesBuilder winLinesBuilder)
            : base(winLinesBuilder)
        {
        }

        protected override List<Line> GetWinLinesBuilder(WinLinesPayload payload, int reelCount)
        {
            // Sections are added in this fixed order, from the award-zone scatter pay to the
            // mini-game trigger, and every call receives the same reelCount.
            return WinLinesBuilder.ClearWinLines()
                .AddAwardZoneScatterPay(payload.AwardZoneScatterPay, reelCount)
                .AddScatterPay(payload.ScatterPay, reelCount)
                .AddWinLines(payload.WinLines, reelCount)
                .AddFreeSpinTrigger(payload.FreeSpinTrigger, reelCount)
                .AddFreeSpinReTrigger(payload.FreeSpinReTrigger, reelCount)
                .AddWildCounter(payload.WildCounter, reelCount)
                .AddPrizeCounter(payload.PrizeCounter, reelCount)
                .AddMiniGameTrigger(payload.MiniGameTrigger, reelCount)
                .Build();
        }
    }
}
