/*
 * Mirrors the Slot240 big-win component for mega wins. The per-spin check skips the last free
 * spin, and the end-of-free-spins exit sends the mega-win event with that response's win type and
 * amount instead.
 */
using ZALVETIA.Machines.Slot.ExtraWinsComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot240
{
    internal class Slot240MegaWinComponent : MegaWinComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.EndOfFreeSpins.ParamedExited += OnEndOfFreeSpinsParamedExited;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.EndOfFreeSpins.ParamedExited -= OnEndOfFreeSpinsParamedExited;
            }
            base.Unsubscribe();
        }
        
        protected override bool ShouldShowMegaWinOnRunnable(string winType)
        {
            return !IsLastRespin() && MegaWinCondition(winType);
        }

        /// <summary>
        /// The last respin means the previous response still had free spins and the current one has
        /// none, such as counts 2 then 0.
        /// </summary>
        private bool IsLastRespin()
        {
            return CurrentResponse.FreeSpins.Count == 0 && PreviousResponse.FreeSpins.Count > 0;
        }

        private void OnEndOfFreeSpinsParamedExited(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current,
            ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
            if (MegaWinCondition(current.WinType))
            {
                SendMegaWinEvent(new ReelsEngine.Awaiter<bool>(), current.WinAmount);
            }
        }
    }
}
