using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    internal static class Slot147Helper
    {
        /// <summary>
        /// A spin won a jackpot when one of its progressive states holds checkpoints (as the
        /// jackpot component of the machines built on this one reads it).
        /// </summary>
        public static bool IsJackpotReceived(SpinResponse response)
        {
            return response?.ProgressiveStates is List<ProgressiveState> states && states.Any(state => state.checkpoints != null);
        }
    }
}
