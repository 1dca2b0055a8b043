/*
 * Turns off reel anticipation during fast spin by returning a NullReelAnticipator, and otherwise
 * defers to the base provider. The check runs on each call, so a change in fast spin takes effect
 * for the next reel asked about.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.FastSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Anticipation
{
    public class Slot450AnticipationProvider : AnticipationProvider
    {
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot450AnticipationProvider(
            IReelAnticipatorFactory anticipatorFactory,
            ISlotFastSpinConditionProvider fastSpinConditionProvider) : base(anticipatorFactory)
        {
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        public override async Task<IReelAnticipator> GetAnticipationAsync(int reelIndex, CancellationToken token)
        {
            // The base call is awaited only when fast spin is off.
            return _fastSpinConditionProvider.IsFastSpinEnabled() 
                ? new NullReelAnticipator()
                : await base.GetAnticipationAsync(reelIndex, token);
        }
    }
}
