using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.TopTapesReplacer
{
    /// <summary>The top icons of every engine's reels replaced by icons drawn from those given.</summary>
    public interface IMultiEngineTopTapesReplacer
    {
        void ReplaceTopTapes(IList<int> icons);
    }
}
