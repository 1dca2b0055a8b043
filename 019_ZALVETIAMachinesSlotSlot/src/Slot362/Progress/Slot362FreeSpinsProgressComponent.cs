/*
 * Adapts the inherited free-spins progress handling so that, when free spins begin, spin progress
 * is refreshed and the bet state is set before the progress facade is disabled.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineTools;
using ZALVETIA.Machines.Slot.Slot.Slot261.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot261;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot362.Progress
{
    internal class Slot362FreeSpinsProgressComponent : Slot261FreeSpinsProgressComponent
    {
        public Slot362FreeSpinsProgressComponent(IGameStateMachine stm, Slot261ProgressFacade progressFacade,
            ReelEngineOverlappingIconsController overlappingIconsController)
            : base(stm, progressFacade, overlappingIconsController)
        {
        }

        protected override async void OnFreeSpinsBegin()
        {
            try
            {
                _progressFacade.UpdateSpinProgressData();
                // Awaited so disabling happens only after the bet state is set; being async void,
                // callers don't wait for any of this.
                await _progressFacade.SetCurrentBetStateAsync();

                _progressFacade.SetEnabled(false);
            }
            catch (Exception)
            {
            }
        }
    }
}
