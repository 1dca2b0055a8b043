/*
 * Decides whether the collectable header applies to a response: it must pass the base sticky-wild
 * check and carry a free-spin mode id that counts as a collectable minigame.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    public class Slot134CollectableHelper: Slot129.BaseStickyWildHelper
    {
        public Slot134CollectableHelper(int stickyWildId)
            :base(stickyWildId)
        {}

        public override bool IsActive(SpinResponse response) => 
            base.IsActive(response) && IsCollectableMode(response);
     
        public bool IsCollectableMode(SpinResponse response)
        {
            return Slot134Helper.IsCollectableMinigame(response.freeSpinModeId);
        }
    }
}
