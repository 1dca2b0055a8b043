/*
 * Locks and unlocks the base game's progress panel by game phase: the panel is unlocked whenever a
 * base game starts and locked whenever free spins start, with its scene given by its own path.
 */
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;

namespace ZALVETIA.Machines.Slot.Slot.Slot156.BaseGame
{
    /// <summary>The base game's progress panel, shown in the base game and locked while free spins run.</summary>
    internal class Slot156BaseGameProgressPanelComponent : Slot156ProgressPanelComponent<Slot156BaseGameProgressPanel>
    {
        public Slot156BaseGameProgressPanelComponent(Slot156BaseGameProgressPanel progressPanel, ISlotBonus progressBonus)
            : base(progressPanel, progressBonus)
        {
        }

        protected override string ProgressPanelSceneName => "slot/pb.object";

        /// <summary>
        /// Unlocking here undoes the lock set when free spins started.
        /// </summary>
        protected override void OnBaseGameStarted(SpinResponse spinResponse)
        {
            _progressPanel.SetLock(false);
        }

        protected override void OnFreeSpinsStarted(SpinResponse spinResponse)
        {
            _progressPanel.SetLock(true);
        }
    }
}
