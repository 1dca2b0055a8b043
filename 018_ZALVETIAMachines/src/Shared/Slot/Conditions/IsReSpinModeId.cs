using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.Conditions
{
    /// <summary>The answer plays re-spins of the mode (its re-spins' mode id, as a machine with several kinds of re-spins numbers them).</summary>
    public class IsReSpinModeId<TResponse> : IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        private readonly int _modeId;

        public IsReSpinModeId(int modeId)
        {
            _modeId = modeId;
        }

        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            return current != null && current.ReSpinModeId == _modeId;
        }
    }
}
