/*
 * Starts the scatter-collection effects for the current spin: it finds the configured scatter
 * icons on the current view reels and, when any are present, starts the flying-icon animation and
 * the bowl update. Neither call is awaited and both use the current stage's cancellation token,
 * not the token passed in, so the worker finishes at once while the effects keep running for the
 * life of the stage.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.FlyingGem.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

public class Slot442CollectAndFlyGemWorker : IWorker
{
    private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;
    private readonly Slot442MainConfig _config;
    private readonly Slot442FlyController _flyController;
    private readonly IStageHolder _stageHolder;
    private readonly Slot442BowlController _bowlController;

    public Slot442CollectAndFlyGemWorker(IResponseProvider<Slot442MaasSpinModel> responseProvider,
        Slot442MainConfig config, Slot442FlyController flyController,
        IStageHolder stageHolder, Slot442BowlController bowlController)
    {
        _responseProvider = responseProvider;
        _config = config;
        _flyController = flyController;
        _stageHolder = stageHolder;
        _bowlController = bowlController;
    }

    public Task DoWorkAsync(CancellationToken token)
    {
        // The search reads the icon list from Icons.ScatterIcons in the config.
        var icons = _responseProvider.Current.ViewReels
            .Find(_config.Icons.ScatterIcons);

        // When no scatter landed, nothing is started.
        if (!icons.Any())
        {
            return Task.CompletedTask;
        }

        // The fly animation and bowl update start one after the other without waiting, so they run
        // side by side.
        _flyController.FlyIconsAnimationAsync(icons, _stageHolder.CurrentStage.StageCancellationToken);
        _bowlController.UpdateBowlsAsync(_stageHolder.CurrentStage.StageCancellationToken);

        return Task.CompletedTask;
    }
}
