/*
 * Turns off reel anticipation during fast spin. When the fast-spin condition holds, it returns a
 * NullReelAnticipator without calling the base factory. Otherwise it defers to the base provider.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.FastSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Anticipation
{
    public class Slot442AnticipationProvider: AnticipationProvider
    {
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot442AnticipationProvider(IReelAnticipatorFactory anticipatorFactory, ISlotFastSpinConditionProvider fastSpinConditionProvider) : base(anticipatorFactory)
        {
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }
        
        public override async Task<IReelAnticipator> GetAnticipationAsync(int reelIndex, CancellationToken token)
        {
            // The condition is checked on every call, so a change to fast spin takes effect from
            // the next reel that asks.
            if (_fastSpinConditionProvider.IsFastSpinEnabled())
            {
                return new NullReelAnticipator();
            }
            return await base.GetAnticipationAsync(reelIndex, token);
        }
    }
}
