/*
 * Handles the end of free spins. It waits a fixed delay, switches the background, starts refilling
 * the main engine reel with random regular icons, and then reports the free-spins amount as a win
 * event. The refill is started but not awaited, so the win event is sent while it may still be
 * running.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Background;
using Evtero;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

public class Slot442EndOfFreeSpinsWorker : IWorker
{
    /// <summary>
    /// This is passed to GameTimer.Wait as the pause before the end-of-free-spins changes begin.
    /// </summary>
    private const int Delay = 600;

    private readonly Slot442ReSpinReelStateController _reSpinReelStateController;
    private readonly Slot442BackgroundController _backgroundController;
    private readonly IEventAggregator _eventAggregator;
    private readonly IResponseProvider<SpinResponse> _responseProvider;

    public Slot442EndOfFreeSpinsWorker(Slot442ReSpinReelStateController reSpinReelStateController, Slot442BackgroundController backgroundController, IEventAggregator eventAggregator, IResponseProvider<SpinResponse> responseProvider)
    {
        _reSpinReelStateController = reSpinReelStateController;
        _backgroundController = backgroundController;
        _eventAggregator = eventAggregator;
        _responseProvider = responseProvider;
    }

    public async Task DoWorkAsync(CancellationToken token)
    {
        // This wait is the only awaited step, so cancelling the token here stops the background
        // switch, refill and win event from happening.
        await GameTimer.Wait(Delay, null, token);

        _backgroundController.ShowBackground("bg");
        
        // The refill uses the worker's own token and is started without being awaited.
        _reSpinReelStateController.FillMainEngineReelWithRandomRegularIconsAsync(token);
        
        // Reports the free spins' whole win (a free spin's win; a re-spin's, where re-spins end the last free spin, is theirs alone).
        _eventAggregator.SendMessage(new SlotEvents.Win(_responseProvider.Current.FreeSpinsAmount, _responseProvider.Current.FreeSpinsAmount));
    }
}
