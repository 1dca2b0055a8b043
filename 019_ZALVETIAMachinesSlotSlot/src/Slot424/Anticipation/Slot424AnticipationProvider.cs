/*
 * Suppresses reel anticipation while fast spin is enabled and defers to the base provider
 * otherwise. The condition is checked on every call, so a change of fast-spin state affects the
 * next reel asked for.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.FastSpin;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Anticipation;

public class Slot424AnticipationProvider : AnticipationProvider
{
    private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
    
    public Slot424AnticipationProvider(
        IReelAnticipatorFactory anticipatorFactory, 
        ISlotFastSpinConditionProvider fastSpinConditionProvider) : base(anticipatorFactory)
    {
        _fastSpinConditionProvider = fastSpinConditionProvider;
    }

    public override async Task<IReelAnticipator> GetAnticipationAsync(int reelIndex, CancellationToken token)
    {
        // With fast spin on, a null anticipator is returned and the base provider is never
        // consulted.
        if (_fastSpinConditionProvider.IsFastSpinEnabled())
        {
            return new NullReelAnticipator();
        }

        var anticipator = await base.GetAnticipationAsync(reelIndex, token);
        return anticipator;
    }
}
