using System.Collections.Generic;
using System.Linq;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// Counts the picks revealed for each prize tier of a "collect three" game: Readin reads one
    /// pick's tier from the server's answer and counts it.
    /// </summary>
    public abstract class MiniGameWinProgress
    {
        /// <summary>The picks counted for each tier, by tier id.</summary>
        protected readonly int[] _steps;

        protected MiniGameWinProgress(int stepsCount)
        {
            _steps = new int[stepsCount];
        }

        public abstract IMiniGameWinResult Readin(BonusLevelResponse response);

        public int GetStep(IMiniGameWinResult result)
        {
            return _steps[result.Id];
        }

        public List<int> GetSteps()
        {
            return _steps.ToList();
        }
    }
}
