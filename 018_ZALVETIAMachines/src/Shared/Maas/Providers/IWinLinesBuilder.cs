/*
 * Declares a fluent builder of win lines. Each Add call appends the lines of one payload kind and
 * returns the builder, so a caller chains from ClearWinLines through the kinds it needs to Build.
 */
using System.Collections.Generic;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Shared.Maas.Providers
{
    /// <summary>
    /// Builds win lines from the combinations' payloads, kind by kind, in the order they are added.
    /// </summary>
    public interface IWinLinesBuilder
    {
        /// <summary>
        /// Lines added earlier stay until this is called, so a builder used for more than one
        /// answer must be cleared first, as WinLinesProvider does.
        /// </summary>
        IWinLinesBuilder ClearWinLines();

        IWinLinesBuilder AddWinLines(Dictionary<string, List<string>> payload, int reelCount);

        IWinLinesBuilder AddScatterPay(Dictionary<string, List<string>> payload, int reelCount);

        IWinLinesBuilder AddAwardZoneScatterPay(Dictionary<string, List<string>> payload, int reelCount);

        IWinLinesBuilder AddFreeSpinTrigger(Dictionary<string, List<string>> payload, int reelCount);

        IWinLinesBuilder AddFreeSpinReTrigger(Dictionary<string, List<string>> payload, int reelCount);

        IWinLinesBuilder AddWildCounter(Dictionary<string, List<string>> payload, int reelCount);

        IWinLinesBuilder AddPrizeCounter(Dictionary<string, List<string>> payload, int reelCount);

        IWinLinesBuilder AddMiniGameTrigger(Dictionary<string, List<string>> payload, int reelCount);

        /// <summary>
        /// Gives the lines added since the last clear, in the order their Add calls came.
        /// </summary>
        List<Line> Build();
    }
}
