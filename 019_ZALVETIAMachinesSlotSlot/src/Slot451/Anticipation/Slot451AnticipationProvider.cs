/*
 * Turns off reel anticipation while fast spin is on. In that case it returns a NullReelAnticipator
 * for every reel; otherwise it hands the request to the base provider.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.FastSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Anticipation
{
    public class Slot451AnticipationProvider : AnticipationProvider
    {
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot451AnticipationProvider(IReelAnticipatorFactory anticipatorFactory, ISlotFastSpinConditionProvider fastSpinConditionProvider) : base(anticipatorFactory)
        {
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        /// <summary>
        /// The fast-spin check is made again on each call, so switching fast spin takes effect from
        /// the next reel asked for.
        /// </summary>
        public override async Task<IReelAnticipator> GetAnticipationAsync(int reelIndex, CancellationToken token)
        {
            if (_fastSpinConditionProvider.IsFastSpinEnabled())
                return new NullReelAnticipator();

            return await base.GetAnticipationAsync(reelIndex, token);
        }
    }
}
