/*
 * Extends the Slot155 free-spins background so that it is switched on entering the FreeSpin state
 * instead of when the scatter state is entered. Each time FreeSpin is entered with a response, the
 * background is shown if that response still lists free spins and hidden if the list is empty.
 */
using ZALVETIA.Machines.Slot.Slot.Slot155;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot178
{
    internal class Slot178FreeSpinsBgComponent : Slot155FreeSpinsBgComponent
    {
        public override void Initialize()
        {
            base.Initialize();
            GameStateMachine.FreeSpin.ParamedEntering += FreeSpinOnParamedEntering;
        }

        public override void Unsubscribe()
        {
            // GameStateMachine may be null at this point, so the handler is detached only when it
            // is present; the base unsubscribe always runs.
            if (GameStateMachine != null)
            {
                GameStateMachine.FreeSpin.ParamedEntering -= FreeSpinOnParamedEntering;
            }
            base.Unsubscribe();
        }

        private void FreeSpinOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            if (current != null)
            {
                if (current.FreeSpins.Count > 0)
                {
                    ShowFreeSpinsBg();
                }
                else
                {
                    HideFreeSpinsBg();
                }
            }
        }

        /// <summary>
        /// The override is left empty so that the inherited scatter handler does nothing; only
        /// FreeSpinOnParamedEntering changes the background.
        /// </summary>
        protected override void ScatterOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
        }
    }
}
