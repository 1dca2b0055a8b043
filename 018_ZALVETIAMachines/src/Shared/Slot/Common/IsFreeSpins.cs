/*
 * Condition for whether free spins are in play, judged from the current and previous spin
 * responses the provider holds.
 */
using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
    /// <summary>
    /// Проверяет имеет ли текущий ответ бекэнда фриспины 
    /// </summary>
    public class IsFreeSpins<TResponse> : ConditionBase, IResponseCondition<TResponse> where TResponse : SpinResponse
    {
        private readonly IResponseProvider<TResponse> _responseProvider;

        public IsFreeSpins(IResponseProvider<TResponse> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public bool IsSatisfied(TResponse current, TResponse previous)
        {
            // current is read on both branches, so it must not be null.
            if (previous == null)
            {
                return current.FreeSpins.Count > 0;
            }
            else
            {
                // With a previous response, previous 3 and current 0 free spins gives true, so the
                // spin ending a series still counts; previous 0 gives false whatever current
                // holds.
                return current.FreeSpins.Count >= 0 && previous.FreeSpins.Count > 0;
            }
        }
        
        public override bool IsSatisfied()
        {
             return IsSatisfied(_responseProvider.Current, _responseProvider.Previous);
        }
    }
}
