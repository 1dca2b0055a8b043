using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot155
{
    /// <summary>
    /// The slot's free spins background, shown as free spins begin and hidden as they end; a scatter
    /// whose answer holds free spins shows it too.
    /// </summary>
    internal class Slot155FreeSpinsBgComponent : AdditionalFreeSpinsBgComponent
    {
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.Scatter.ParamedEntered += ScatterOnParamedEntered;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Scatter.ParamedEntered -= ScatterOnParamedEntered;
            }
            base.Unsubscribe();
        }

        protected virtual void ScatterOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            if (current != null && current.FreeSpins.Count > 0)
            {
                ShowFreeSpinsBg();
            }
        }
    }
}
