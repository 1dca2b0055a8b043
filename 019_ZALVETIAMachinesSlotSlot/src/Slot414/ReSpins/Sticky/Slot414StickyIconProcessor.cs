/*
 * Drives the sticky-icon step of a respin, adding collect handling on top of boosting. Newly
 * landed sticky icons, meaning those without a control yet, have their info processed
 * concurrently. On plain spins they then get a landing animation. On recovery they get a static
 * display; otherwise they get a timed value reveal followed, for each side, by boosts and then
 * collects, with left before right. Every coin value drawn carries a boost flag from the boost
 * provider and a collect flag taken from the current spin response.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Collect;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Providers;
using Evtero;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky
{
    public class Slot414StickyIconProcessor : Slot367StickyIconProcessor
    {
        private readonly ISlot414CollectFlowController _collectFlowController;
        private readonly ISlot414CollectIconsProvider _collectIconsProvider;

        public Slot414StickyIconProcessor(IResponseProvider<Slot367MaasSpinModel> responseProvider, ISlot367ChipsValueProvider chipsValueProvider, Slot367IconsConfig iconsConfig,
            ISlot367StickyIconProvider stickyIconsProvider, IStickyIconController stickyIconController, IFramePulse framePulse, IJackpotTypeToIdMappingConfig typeToIdMappingConfig,
            IResponseProvider<Slot367MaasStartGameModel> startGameResponseProvider, Slot367ParamsConfig paramsConfig, IBetManagerProvider betManagerProvider, ISlotSceneProvider sceneProvider,
            ISlot367StickyIconBoostFlowController boostFlowController, ISlot367BoostIconsProvider boostIconsProvider, ISlot414CollectFlowController collectFlowController,
            ISlot414CollectIconsProvider collectIconsProvider) : base(responseProvider, chipsValueProvider, iconsConfig, stickyIconsProvider, stickyIconController, framePulse,
            typeToIdMappingConfig, startGameResponseProvider, paramsConfig, betManagerProvider, sceneProvider, boostFlowController, boostIconsProvider)
        {
            _collectFlowController = collectFlowController;
            _collectIconsProvider = collectIconsProvider;
        }

        public override async Task ProcessStickyIconsAsync(bool isReSpinTrigger, bool isRecovery, CancellationToken token)
        {
            var landedIcons = StickyIconsProvider.GetStickyIcons();
            var processInfoTasks = new List<Task>();
            var newLandedIcons = new List<IconIndex>();

            foreach (var landedIcon in landedIcons)
            {
                // Icons that already have a sticky control are skipped, so only new landings are
                // processed and shown.
                if (StickyIconController.IsExists(landedIcon.AsPoint())) continue;

                processInfoTasks.Add(ProcessIconInfoAsync(landedIcon, isReSpinTrigger, token));
                newLandedIcons.Add(landedIcon);
            }

            // Waits for every info task before animating. The tasks run concurrently, so their
            // order among icons is not fixed.
            await Task.WhenAll(processInfoTasks);

            // The landing animation plays only on a plain spin, not on the trigger spin or during
            // recovery.
            if (!isReSpinTrigger && !isRecovery)
            {
                await PlayLandingAsync(newLandedIcons, token);
            }

            // During recovery the mode comes from the start-game response; otherwise it comes from
            // the current spin response.
            var reSpinMode = isRecovery ? StartGameResponseProvider.Current.RespinMode : ResponseProvider.Current.RespinMode;

            if (isRecovery)
            {
                ShowStickyStatic(newLandedIcons, reSpinMode, token);
            }
            else
            {
                await ShowIconsValueAsync(newLandedIcons, false, isReSpinTrigger, token);
                
                // For each side, boosts run before collects, and the left side finishes before the
                // right side is shown, boosted and collected.
                await BoostFlowController.BoostIconsAsync(Slot367ScatPrizeSide.LeftPrize, token);
                await _collectFlowController.CollectIconsAsync(Slot367ScatPrizeSide.LeftPrize, token);

                // Only BothLions gets a separate right-side reveal here; the right boost and
                // collect below run in every mode.
                if (reSpinMode == Slot367RespinMode.BothLions)
                {
                    await ShowStickyForSide(newLandedIcons, Slot367ScatPrizeSide.RightPrize, false, token);
                }

                await BoostFlowController.BoostIconsAsync(Slot367ScatPrizeSide.RightPrize, token);
                await _collectFlowController.CollectIconsAsync(Slot367ScatPrizeSide.RightPrize, token);
            }
        }

        protected override Task ShowStickyForSide(IList<IconIndex> icons, Slot367ScatPrizeSide side, bool isFirst, CancellationToken token)
        {
            // A cancelled token ends the method before any value is set.
            if (token.IsCancellationRequested)
            {
                return Task.CompletedTask;
            }

            var tasks = new List<Task>();

            // Delays use the list index, so skipped icons still occupy a slot: the third icon
            // waits 2 × ShowIconDelay even if the first icon was skipped.
            for (var i = 0; i < icons.Count; i++)
            {
                var iconPosition = icons[i].AsPoint();

                if (!StickyIconController.IsExists(iconPosition))
                {
                    continue;
                }

                var uiControl = StickyIconController.GetIcon<Slot367StickyIconUiControl>(iconPosition);
                var isBoosted = BoostIconsProvider.HasBoost(iconPosition, side);
                var isCollected = _collectIconsProvider.IsCollect(iconPosition, side);
                // The coin value and its boost and collect flags are set before the staggered show
                // starts.
                uiControl.SetCoinValue(side, GetChipValueBySide(iconPosition, side), TypeToIdMappingConfig.TypeToIdMapping, isBoosted, isCollected);
                tasks.Add(ShowIconForSideWithDelayAsync(uiControl, side, i * ShowIconDelay, isFirst, token));
            }

            return Task.WhenAll(tasks);
        }

        protected override async Task ShowIconsValueAsync(IList<IconIndex> icons, bool isRecovery, bool isRespinTrigger, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            var showAsyncIconsTasks = new List<Task>();
            var reSpinMode = isRecovery ? StartGameResponseProvider.Current.RespinMode : ResponseProvider.Current.RespinMode;

            // The shared prize delay is awaited once, and only when there is something to show.
            if (!icons.IsNullOrEmpty())
            {
                await GameTimer.Wait(ShowPrizeDelay, FramePulse, token);
            }

            for (var i = 0; i < icons.Count; i++)
            {
                var iconPosition = icons[i].AsPoint();

                if (!StickyIconController.IsExists(iconPosition))
                {
                    continue;
                }

                var uiControl = StickyIconController.GetIcon<Slot367StickyIconUiControl>(iconPosition);

                // BothPots and BothLions reveal the left prize first and RightLion reveals the
                // right prize; any other mode sets and shows nothing here.
                if (reSpinMode == Slot367RespinMode.BothPots || reSpinMode == Slot367RespinMode.BothLions)
                {
                    var isBoosted = BoostIconsProvider.HasBoost(iconPosition, Slot367ScatPrizeSide.LeftPrize);
                    var isCollected = _collectIconsProvider.IsCollect(iconPosition, Slot367ScatPrizeSide.LeftPrize);
                    uiControl.SetCoinValue(Slot367ScatPrizeSide.LeftPrize, 
                        GetChipValueBySide(iconPosition, Slot367ScatPrizeSide.LeftPrize), TypeToIdMappingConfig.TypeToIdMapping, isBoosted, isCollected);
                    showAsyncIconsTasks.Add(ShowIconWithDelayAync(uiControl, Slot367ScatPrizeSide.LeftPrize, isRecovery, isRespinTrigger, token, i * ShowIconDelay));
                }
                else if (reSpinMode == Slot367RespinMode.RightLion)
                {
                    var isBoosted = BoostIconsProvider.HasBoost(iconPosition, Slot367ScatPrizeSide.RightPrize);
                    var isCollected = _collectIconsProvider.IsCollect(iconPosition, Slot367ScatPrizeSide.RightPrize);
                    uiControl.SetCoinValue(Slot367ScatPrizeSide.RightPrize,
                        GetChipValueBySide(iconPosition, Slot367ScatPrizeSide.RightPrize), TypeToIdMappingConfig.TypeToIdMapping, isBoosted, isCollected);
                    showAsyncIconsTasks.Add(ShowIconWithDelayAync(uiControl, Slot367ScatPrizeSide.RightPrize, isRecovery, isRespinTrigger, token, i * ShowIconDelay));
                }
            }

            // Completes when every staggered reveal has finished.
            await Task.WhenAll(showAsyncIconsTasks);
        }
    }
}
