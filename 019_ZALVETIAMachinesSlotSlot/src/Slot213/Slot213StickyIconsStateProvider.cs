using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    /// <summary>
    /// The rocks' states a spin's response tells (its sticky states' feature), by cell counted line by line.
    /// </summary>
    internal class Slot213StickyIconsStateProvider
    {
        public IDictionary<int, string> GetStates(SpinResponse response)
        {
            return response.GetStickyStatesFeature().GroupBy(sticky => sticky.PositionId)
                .ToDictionary(cell => cell.Key, cell => cell.Last().RockState);
        }
    }
}
