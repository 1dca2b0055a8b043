/*
 * Runs the spin's progression step: it plays the trail animations, then awaits the pot
 * controller's slap and transition sequence.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots.Workers;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Conditions;
using Core.ReelNetAPI;
using Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;
using Slot367.Model;
using Slot414.Features.Trails;

public class Slot414ProgressionWorker : IWorker
{
    private readonly Dictionary<bool, ISlot414TrailProcessor> _trailProcessors;
    private readonly ISlot414PotController _potController;
    private readonly ICondition _isFsEnd;
    private readonly ICondition _isRsStart;
    private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;
    
    public Slot414ProgressionWorker(
        IList<ISlot414TrailProcessor> trailController,
        ISlot414PotController potController,
        IConditionProvider conditionProvider,
        ISpinStopFooter footer,
        IResponseProvider<Slot367MaasSpinModel> responseProvider)
    {
        // Trail processors are keyed by IsExtendedGrid and picked by whether the current re-spin
        // came from free spins; a duplicate flag throws here.
        _trailProcessors = trailController.ToDictionary(x => x.IsExtendedGrid);
        _potController = potController;
        _responseProvider = responseProvider;
        _isFsEnd = conditionProvider.GetCondition<ICondition>("IsFreeSpinsEnd");
        _isRsStart = conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
    }
    
    public async Task DoWorkAsync(CancellationToken token)
    {
        _trailProcessors[_responseProvider.Current.IsReSpinFromFreeSpin].PlayTrailAnimations();
        // Only at the end of free spins or the start of re-spins can the worker's token cancel the
        // pot sequence; otherwise CancellationToken.None lets it run to the end.
        if (_isFsEnd.IsSatisfied() || _isRsStart.IsSatisfied())
        {
            await _potController.GetHitActionAsync(token);
            return;
        }
        await _potController.GetHitActionAsync(CancellationToken.None);
    }
}
