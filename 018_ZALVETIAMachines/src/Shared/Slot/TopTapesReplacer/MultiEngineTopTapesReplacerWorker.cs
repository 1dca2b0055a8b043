using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.TopTapesReplacer
{
    /// <summary>The reels' top icons replaced by the machine's icons given (its regular or dimmed ones), as a worker.</summary>
    public class MultiEngineTopTapesReplacerWorker : IWorker
    {
        private readonly IMultiEngineTopTapesReplacer _replacer;
        private readonly IList<int> _icons;

        public MultiEngineTopTapesReplacerWorker(IMultiEngineTopTapesReplacer replacer, IList<int> icons)
        {
            _replacer = replacer;
            _icons = icons;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _replacer.ReplaceTopTapes(_icons);
            return Task.CompletedTask;
        }
    }
}
