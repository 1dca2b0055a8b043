using System;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.FreeSpins
{
    /// <summary>Machine 153's free spins' counts.</summary>
    internal static class Slot153Helper
    {
        /// <summary>
        /// The coins still to collect before the next slot opens: up to the next whole step of the progress (at most its
        /// size), e.g. progress 13 of 30 with steps of 10 leaves 7; none once the progress is full.
        /// </summary>
        public static int GetCoinsToCollect(ProgressiveState state, int progressStepSize)
        {
            var nextStep = Math.Min(state.progressiveSize, (state.currentProgress / progressStepSize + 1) * progressStepSize);
            return Math.Max(0, nextStep - state.currentProgress);
        }
    }
}
