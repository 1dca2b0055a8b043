using System.Collections.Generic;
using System.Linq;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Shared.Maas.Providers
{
    /// <summary>
    /// Makes a line of each payload entry. An entry's key is the line's number (from 1), or "number:win" with the
    /// line's win in coins; its positions are "line,reel" and become the engine's flat icon indexes
    /// (line * reelCount + reel). A key that is no number gives the index -1 (a scatter's win); the scatters' pays
    /// and the free spins' triggers are marked as scatters.
    /// </summary>
    public class WinLinesBuilder : IWinLinesBuilder
    {
        private readonly List<Line> _lines = new List<Line>();

        public IWinLinesBuilder ClearWinLines()
        {
            _lines.Clear();
            return this;
        }

        public IWinLinesBuilder AddWinLines(Dictionary<string, List<string>> payload, int reelCount) => Add(payload, reelCount);

        public IWinLinesBuilder AddScatterPay(Dictionary<string, List<string>> payload, int reelCount) => Add(payload, reelCount, true);

        public IWinLinesBuilder AddAwardZoneScatterPay(Dictionary<string, List<string>> payload, int reelCount) => Add(payload, reelCount, true, true);

        public IWinLinesBuilder AddFreeSpinTrigger(Dictionary<string, List<string>> payload, int reelCount) => Add(payload, reelCount, true);

        public IWinLinesBuilder AddFreeSpinReTrigger(Dictionary<string, List<string>> payload, int reelCount) => Add(payload, reelCount, true);

        public IWinLinesBuilder AddWildCounter(Dictionary<string, List<string>> payload, int reelCount) => Add(payload, reelCount);

        public IWinLinesBuilder AddPrizeCounter(Dictionary<string, List<string>> payload, int reelCount) => Add(payload, reelCount);

        public IWinLinesBuilder AddMiniGameTrigger(Dictionary<string, List<string>> payload, int reelCount) => Add(payload, reelCount);

        public List<Line> Build()
        {
            return _lines.ToList();
        }

        private IWinLinesBuilder Add(Dictionary<string, List<string>> payload, int reelCount, bool isScatter = false, bool isAwardZone = false)
        {
            if (payload == null)
            {
                return this;
            }

            foreach (var entry in payload)
            {
                var key = entry.Key.Split(':');
                _lines.Add(new Line
                {
                    LineIndex = int.TryParse(key[0], out var index) ? index : -1,
                    WinAmount = key.Length > 1 && long.TryParse(key[1], out var win) ? win : 0,
                    IconsIndexes = entry.Value.Select(position => ToIconIndex(position, reelCount)).ToList(),
                    IsScatter = isScatter,
                    IsAwardZone = isAwardZone
                });
            }

            return this;
        }

        private static int ToIconIndex(string position, int reelCount)
        {
            var parts = position.Split(',');
            return int.Parse(parts[0]) * reelCount + int.Parse(parts[1]);
        }
    }
}
