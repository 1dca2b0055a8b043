/*
 * Extends the auto-spin animation component so that each spin first clears per-spin Slot424 state:
 * the stop-pressed flag goes back to false and all sticky icons are removed. It then waits for the
 * game's next frame pass and only after that runs the base spin handling.
 */
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Threading;
using ZALVETIA.Machines.Shared.Slot.Footer.FastStop;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot424
{
    internal class Slot424SpinGameLogicComponentListener : AutoSpinAnimationComponent
    {
        private readonly Game _game;
        private readonly DefaultSlotStopPressedProvider _stopPressedProvider;
        private readonly Slot424StickyIconsController _stickyIconsController;

        public Slot424SpinGameLogicComponentListener(Game game,
            DefaultSlotStopPressedProvider stopPressedProvider,
            Slot424StickyIconsController stickyIconsController,
            FooterComponent footerComponent,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IStageHolder stageHolder)
            : base(footerComponent, faceliftFeatureChecker, gameSession, stageHolder)
        {
            _game = game;
            _stopPressedProvider = stopPressedProvider;
            _stickyIconsController = stickyIconsController;
        }

        protected override async Task OnSpinAsync(CancellationToken token)
        {
            // Slot424MakeRequestToStopWorker sets this kind of flag to true when its stop sequence
            // is cancelled, so it is cleared here before the new spin runs.
            _stopPressedProvider.HasStopPressed = false;
            _stickyIconsController.RemoveAllIcons();
            // The base spin starts only after this frame pass, so the sticky icon removal is
            // issued at least one frame earlier.
            await _game.NextFrameActionPass;
            await base.OnSpinAsync(token);
        }
    }
}
