/*
 * Handles sticky wilds outside the collectable minigame. The component hooks the base sticky-wild
 * handlers directly onto the free spin, recovery and end-of-free-spins states. Its helper reports
 * active only when the mode is not collectable, the mirror of the collectable helper's check.
 */
using ZALVETIA.Machines.Slot.Slot.Slot129;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Scatter
{
    internal class Slot134StickyWildComponent : Slot129StickyWildComponent
    {
        public Slot134StickyWildComponent(BaseStickyWildHelper helper) : base(helper)
        {
        }

        public override void Subscribe()
        {
            // The base request is attached directly, with no highlighting and no scatter delay,
            // unlike the collectable component.
            GameStateMachine.FreeSpin.ParamedEntering += MakeRequestOnParamedEntering;

            GameStateMachine.FreeSpinRecovery.ParamedEntered += FreeSpinRecoveryParamedEntered;

            GameStateMachine.EndOfFreeSpins.ParamedEntering += EndFreeSpin;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.FreeSpin.ParamedEntering -= MakeRequestOnParamedEntering;
                GameStateMachine.FreeSpinRecovery.ParamedEntered -= FreeSpinRecoveryParamedEntered;
                GameStateMachine.EndOfFreeSpins.ParamedEntering -= EndFreeSpin;
            }
        }
    }

    public class Slot134StickyWildHelper: Slot129.BaseStickyWildHelper
    {
        public Slot134StickyWildHelper(int stickyWildId)
            :base(stickyWildId)
        {}

        /// <summary>
        /// Because the mode check is negated, a response can never be active for both this helper
        /// and Slot134CollectableHelper, since both also require their base check.
        /// </summary>
        public override bool IsActive(SpinResponse response) => 
            base.IsActive(response) && !Slot134Helper.IsCollectableMinigame(response.freeSpinModeId);
     }
}
