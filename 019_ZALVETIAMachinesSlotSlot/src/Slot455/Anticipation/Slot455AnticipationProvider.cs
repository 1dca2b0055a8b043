using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.FastSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Anticipation
{
    /// <summary>
    /// The machine's anticipation (registered by its anticipation module): none while fast spin is on, else the
    /// anticipator factory's, as the 4xx machines' providers beside it give theirs.
    /// </summary>
    public class Slot455AnticipationProvider : AnticipationProvider
    {
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;

        public Slot455AnticipationProvider(IReelAnticipatorFactory anticipatorFactory, ISlotFastSpinConditionProvider fastSpinConditionProvider)
            : base(anticipatorFactory)
        {
            _fastSpinConditionProvider = fastSpinConditionProvider;
        }

        public override async Task<IReelAnticipator> GetAnticipationAsync(int reelIndex, CancellationToken token)
        {
            if (_fastSpinConditionProvider.IsFastSpinEnabled())
                return new NullReelAnticipator();

            return await base.GetAnticipationAsync(reelIndex, token);
        }
    }
}
