/*
 * Waits until every active reel engine that is still spinning has stopped, then sends a Stop
 * message. Each such reel gets a WaitForSlotStop action. These run in parallel on the frame pulse,
 * so the wait lasts as long as the slowest reel.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using JetBrains.Annotations;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers;

[UsedImplicitly]
public class Slot424WaitReelsStopWorker : IWorker
{
    private readonly IFramePulse _framePulse;
    private readonly IMultiReelEngine _multiReelEngine;
    private readonly IEventAggregator _eventAggregator;

    public Slot424WaitReelsStopWorker(IFramePulse framePulse, IMultiReelEngine multiReelEngine, IEventAggregator eventAggregator)
    {
        _framePulse = framePulse;
        _multiReelEngine = multiReelEngine;
        _eventAggregator = eventAggregator;
    }

    public async Task DoWorkAsync(CancellationToken token)
    {
        // Reels that are inactive or already stopped are left out. This query is filtered only
        // once, when ToList runs on the next line.
        var activeReels = _multiReelEngine.ReelEngines.Where(r => r.Active && !r.IsStopped);
        var stopActions = new ParallelInterval(activeReels.Select(r => new WaitForSlotStop(r)).ToList());

        await _framePulse.StartActionAsync(stopActions, token);
        // Sent only after the awaited wait returns, so listeners see Stop after all waited reels
        // have stopped.
        _eventAggregator.SendMessage<Stop>();
    }
}
