using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>
    /// Reads the free spins' progressive of machine 119's family from a response: its state (the progressive of the
    /// machine's id), whether its end is reached and which engines collect for it (the machine's own).
    /// </summary>
    public abstract class Slot119ProgressiveStateHelper
    {
        /// <summary>The id of the free spins' progressive among the response's progressive states.</summary>
        protected abstract int ProgressiveStateId { get; }

        public abstract bool IsProgressiveEngineActive(SpinResponse current, int reelEngineIndex);

        /// <summary>The free spins' progressive of the response; null when the response holds none.</summary>
        public ProgressiveState GetProgressiveState(SpinResponse response)
        {
            return response == null ? null : SpinResponseExtensions.ProgressiveStates(response).FirstOrDefault(state => state.id == ProgressiveStateId);
        }

        /// <summary>Whether the response's progress has reached its size (false without a response or a state).</summary>
        public bool IsEndOfProgressReached(SpinResponse response)
        {
            var state = GetProgressiveState(response);
            return state != null && state.currentProgress >= state.progressiveSize;
        }
    }
}
