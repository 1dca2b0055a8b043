/*
 * Pins scatter icons as sticky icons during respins and shows their coin prizes. The steps are
 * sticking, then landing or reveal animations with a single sound per batch, then writing each
 * icon's value for a prize side and showing it with a per-icon stagger. The respin mode is read
 * from the spin response, or from the start-game response when recovering. On a normal pass the
 * left prize is shown and boosted first, and in BothLions mode the right prize follows with its
 * own boost. AddStickyIconsAsync records the icons it stuck, and ShowStickyForLeftAsync and
 * ShowStickyForRightAsync may reuse that record instead of the provider's list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Respins;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core.Sounds;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins
{
    public class Slot367StickyIconProcessor : ISlot367StickyIconProcessor, System.IDisposable
    {
        /// <summary>
        /// Ids of sound nodes in the sound scene; they are looked up only when the lazy sound
        /// fields below are first read.
        /// </summary>
        private const string RevealSoundId = "scatter_rotates";
        private const string ScatterLandingId = "scatter_rs_landing";
        /// <summary>
        /// Stagger step for prize animations: the icon at list index i waits i * 400 before
        /// showing, so index 3 waits 1200.
        /// </summary>
        protected const int ShowIconDelay = 400;
        /// <summary>
        /// Factor applied to chip values below the Mini jackpot mapping, so those values pass
        /// through unscaled.
        /// </summary>
        private const int Multiplier = 1;
        /// <summary>
        /// Single pause taken once before any prize is shown in ShowIconsValueAsync, and only when
        /// the list has icons.
        /// </summary>
        protected const int ShowPrizeDelay = 500;
        protected readonly IStickyIconController StickyIconController;
        protected readonly ISlot367StickyIconProvider StickyIconsProvider;
        private readonly ISlot367ChipsValueProvider _chipsValueProvider;
        private readonly Slot367IconsConfig _iconsConfig;
        protected readonly IResponseProvider<Slot367MaasSpinModel> ResponseProvider;
        protected readonly IResponseProvider<Slot367MaasStartGameModel> StartGameResponseProvider;
        protected readonly IFramePulse FramePulse;
        protected readonly IJackpotTypeToIdMappingConfig TypeToIdMappingConfig;
        private readonly Slot367ParamsConfig _paramsConfig;
        private readonly IBetManagerProvider _betManagerProvider;
        /// <summary>
        /// The nodes are resolved on first play rather than in the constructor; a null extracted
        /// sound is skipped at the call site by the null-conditional call.
        /// </summary>
        private readonly System.Lazy<SoundPlayerNode> _revealSound;
        private readonly System.Lazy<SoundPlayerNode> _landingSound;
        protected readonly ISlot367BoostIconsProvider BoostIconsProvider;
        protected readonly ISlot367StickyIconBoostFlowController BoostFlowController;
        /// <summary>
        /// Static prize display used when recovering, keyed by respin mode; a mode missing from
        /// this map leaves the icon unchanged.
        /// </summary>
        private readonly Dictionary<Slot367RespinMode, System.Action<Slot367StickyIconUiControl, Evtero.Point>> _recoveryStaticTasks;
        /// <summary>
        /// Icons newly stuck by the most recent AddStickyIconsAsync call; each call replaces the
        /// list rather than appending to it.
        /// </summary>
        private List<IconIndex> _newStickyIconsCache = new List<IconIndex>();

        public Slot367StickyIconProcessor(IResponseProvider<Slot367MaasSpinModel> responseProvider,
            ISlot367ChipsValueProvider chipsValueProvider,
            Slot367IconsConfig iconsConfig,
            ISlot367StickyIconProvider stickyIconsProvider,
            IStickyIconController stickyIconController,
            IFramePulse framePulse,
            IJackpotTypeToIdMappingConfig typeToIdMappingConfig,
            IResponseProvider<Slot367MaasStartGameModel> startGameResponseProvider,
            Slot367ParamsConfig paramsConfig,
            IBetManagerProvider betManagerProvider,
            ISlotSceneProvider sceneProvider,
            ISlot367StickyIconBoostFlowController boostFlowController,
            ISlot367BoostIconsProvider boostIconsProvider)
        {
            ResponseProvider = responseProvider;
            _chipsValueProvider = chipsValueProvider;
            _iconsConfig = iconsConfig;
            StickyIconsProvider = stickyIconsProvider;
            StickyIconController = stickyIconController;
            FramePulse = framePulse;
            TypeToIdMappingConfig = typeToIdMappingConfig;
            StartGameResponseProvider = startGameResponseProvider;
            _paramsConfig = paramsConfig;
            _betManagerProvider = betManagerProvider;
            BoostFlowController = boostFlowController;
            BoostIconsProvider = boostIconsProvider;
            _revealSound = new System.Lazy<SoundPlayerNode>(() => sceneProvider.SoundScene.FindById<ControlNode>(RevealSoundId).ExtractSound());
            _landingSound = new System.Lazy<SoundPlayerNode>(() => sceneProvider.SoundScene.FindById<ControlNode>(ScatterLandingId).ExtractSound());


            // Each recovery mode shows only the sides that mode pays: both sides, left only or
            // right only.
            _recoveryStaticTasks = new Dictionary<Slot367RespinMode, System.Action<Slot367StickyIconUiControl, Evtero.Point>>
            {
                { Slot367RespinMode.BothLions, ShowBothStatic },
                { Slot367RespinMode.LeftLion, ShowLeftStatic },
                { Slot367RespinMode.RightLion, ShowRightStatic }
            };
        }

        /// <summary>
        /// Sticks every provider icon that has no sticky icon yet, running all stick operations
        /// concurrently; with no new icons the returned task is already complete.
        /// </summary>
        public Task AddStickyIconsAsync(bool isRespinTrigger, CancellationToken token)
        {
            IList<IconIndex> icons = StickyIconsProvider.GetStickyIcons();
            List<Task> showTasks = new List<Task>();
            // Reset before the loop so the cache holds only this call's new icons, even when none
            // are added.
            _newStickyIconsCache = new List<IconIndex>();

            foreach (IconIndex iconIndex in icons)
            {
                // Skipping positions that already hold a sticky icon keeps icons from earlier
                // respins from being stuck a second time.
                if (StickyIconController.IsExists(iconIndex.AsPoint())) continue;
                showTasks.Add(ProcessIconInfoAsync(iconIndex, isRespinTrigger, token));
                _newStickyIconsCache.Add(iconIndex);
            }

            return Task.WhenAll(showTasks);
        }

        /// <summary>
        /// Sticks new icons and then runs one of two paths. In recovery it shows their values
        /// statically. Otherwise it animates the landing unless this is the trigger spin, shows the
        /// values, and applies the left boost. In BothLions mode it then shows and boosts the right
        /// side as well.
        /// </summary>
        public virtual async Task ProcessStickyIconsAsync(bool isRespinTrigger, bool isRecovery, CancellationToken token)
        {
            IList<IconIndex> icons = StickyIconsProvider.GetStickyIcons();
            List<Task> showTasks = new List<Task>();
            List<IconIndex> newLandedIcons = new List<IconIndex>();

            foreach (IconIndex iconIndex in icons)
            {
                if (StickyIconController.IsExists(iconIndex.AsPoint())) continue; 
                showTasks.Add(ProcessIconInfoAsync(iconIndex, isRespinTrigger, token));
                newLandedIcons.Add(iconIndex);
            }

            // All sticks must finish before the landing and value steps, because those steps look
            // icons up through GetIcon and skip positions that do not exist yet.
            await Task.WhenAll(showTasks);

            // Landing animation is played only on ordinary respins; the trigger spin reveals its
            // icons separately and recovery shows them without animation.
            if (!isRespinTrigger && !isRecovery)
            {
                await PlayLandingAsync(newLandedIcons, token);
            }

            Slot367RespinMode respinMode = isRecovery
                ? StartGameResponseProvider.Current.RespinMode
                : ResponseProvider.Current.RespinMode;

            if (isRecovery)
            {
                // Recovery applies values and final prize states directly, with no delays, sounds
                // or boost flow.
                ShowStickyStatic(newLandedIcons, respinMode, token);
            }
            else
            {
                await ShowIconsValueAsync(newLandedIcons, isRecovery, isRespinTrigger, token);
                // The left-side boost is requested on every non-recovery pass, whatever the respin
                // mode.
                await BoostFlowController.BoostIconsAsync(Slot367ScatPrizeSide.LeftPrize, token);

                if (respinMode == Slot367RespinMode.BothLions)
                {
                    // The right prize uses the after-left transition (isFirst false) because the
                    // left prize is already on these icons.
                    await ShowStickyForSide(newLandedIcons, Slot367ScatPrizeSide.RightPrize, false, token);
                    await BoostFlowController.BoostIconsAsync(Slot367ScatPrizeSide.RightPrize, token);
                }
            }
        }

        /// <summary>
        /// Plays the reveal animation on every provider icon that is already stuck and then shows
        /// their values; the values step gets isRespinTrigger false, so the reveal is not played a
        /// second time.
        /// </summary>
        public async Task RevealStickyIconsAsync(bool isRecovery, CancellationToken token)
        {
            // A cancelled token returns before any sound or animation starts.
            if (token.IsCancellationRequested) return;

            IList<IconIndex> icons = StickyIconsProvider.GetStickyIcons();
            List<Task> revealTasks = new List<Task>();
            var needSound = false;
            foreach (IconIndex iconIndex in icons)
            {
                var point = iconIndex.AsPoint();
                if (!StickyIconController.IsExists(point)) continue;
                Slot367StickyIconUiControl stickyIcon = StickyIconController.GetIcon<Slot367StickyIconUiControl>(point);
                needSound = true;
                revealTasks.Add(stickyIcon.PlayRevealAsync(token));
            }
            if (needSound)
            {
                // One reveal sound for the whole batch, played only if at least one icon is
                // revealed.
                _revealSound.Value?.PlaySound();
            }
            await Task.WhenAll(revealTasks);
            await ShowIconsValueAsync(icons, isRecovery, false, token);
        }

        /// <summary>
        /// The after-left and after-right variants use all current sticky icons with the transition
        /// animation, while the plain left and right variants use only new icons with the
        /// first-show animation.
        /// </summary>
        public Task ShowStickyForRightAfterLeftAsync(CancellationToken token) =>
            ShowStickyForSide(StickyIconsProvider.GetStickyIcons(), Slot367ScatPrizeSide.RightPrize, false, token);

        public Task ShowStickyForLeftAfterRightAsync(CancellationToken token) =>
            ShowStickyForSide(StickyIconsProvider.GetStickyIcons(), Slot367ScatPrizeSide.LeftPrize, false, token);

        public Task ShowStickyForLeftAsync(CancellationToken token) =>
            ShowStickyForSide(GetNewStickyIcons(), Slot367ScatPrizeSide.LeftPrize, true, token);

        public Task ShowStickyForRightAsync(CancellationToken token) =>
            ShowStickyForSide(GetNewStickyIcons(), Slot367ScatPrizeSide.RightPrize, true, token);

        public void RemoveIcons()
        {
            StickyIconController.RemoveIcons();
        }

        /// <summary>
        /// Sticks the icon using its drawable index as a string id. On non-trigger spins the icon
        /// is set to a static empty state until a value is written, while trigger-spin icons keep
        /// their stuck state for the later reveal.
        /// </summary>
        protected async Task ProcessIconInfoAsync(IconIndex icon, bool isRespinTrigger, CancellationToken token)
        {
            int iconId = icon.DrawableIndex;
            Evtero.Point position = icon.AsPoint();

            Slot367StickyIconUiControl stickyIcon = await StickyIconController.StickAsync<Slot367StickyIconUiControl>(iconId.ToString(), position, token);

            if (!isRespinTrigger)
            {
                stickyIcon.SetStaticEmpty();
            }
        }

        /// <summary>
        /// Writes each existing icon's value for the given side with its boost flag and starts its
        /// staggered prize animation. The delay comes from the list index, so skipped positions
        /// still use a slot: with icons at indexes 0 and 2 present, the second waits 800.
        /// </summary>
        protected virtual Task ShowStickyForSide(IList<IconIndex> icons, Slot367ScatPrizeSide side, bool isFirst, CancellationToken token)
        {
            if (token.IsCancellationRequested) return Task.CompletedTask;

            List<Task> showTasks = new List<Task>();

            for (int i = 0; i < icons.Count; i++)
            {
                Evtero.Point position = icons[i].AsPoint();
                if (!StickyIconController.IsExists(position)) continue;

                Slot367StickyIconUiControl stickyIcon = StickyIconController.GetIcon<Slot367StickyIconUiControl>(position);
                bool hasBoost = BoostIconsProvider.HasBoost(position, side);

                stickyIcon.SetCoinValue(side, GetChipValueBySide(position, side), TypeToIdMappingConfig.TypeToIdMapping, hasBoost);
                showTasks.Add(ShowIconForSideWithDelayAsync(stickyIcon, side, i * ShowIconDelay, isFirst, token));
            }

            return Task.WhenAll(showTasks);
        }

        protected async Task ShowIconForSideWithDelayAsync(Slot367StickyIconUiControl stickyIcon, Slot367ScatPrizeSide side, int delay, bool isFirst, CancellationToken token)
        {
            // The wait comes first so the stagger applies to both the first-show and the
            // transition animations.
            await GameTimer.Wait(delay, FramePulse, token);
            if (isFirst)
            {
                await stickyIcon.ShowPrizeAsync(side, token);
                return;
            }
            if (side == Slot367ScatPrizeSide.RightPrize)
                await stickyIcon.ShowRightPrizeAfterLeft(token);
            else
                await stickyIcon.ShowLeftPrizeAfterRight(token);
        }

        /// <summary>
        /// Plays the landing animation on every listed icon that exists, with one landing sound for
        /// the batch when at least one icon animates.
        /// </summary>
        protected Task PlayLandingAsync(IList<IconIndex> iconIndexes, CancellationToken token)
        {
            if (token.IsCancellationRequested) return Task.CompletedTask;

            List<Task> showTasks = new List<Task>();
            var needSound = false;
            for (int i = 0; i < iconIndexes.Count; i++)
            {
                Evtero.Point position = iconIndexes[i].AsPoint();
                if (!StickyIconController.IsExists(position)) continue;

                Slot367StickyIconUiControl stickyIcon = StickyIconController.GetIcon<Slot367StickyIconUiControl>(position);
                needSound = true;
                showTasks.Add(stickyIcon.PlayLandingAsync(token));
            }
            
            if (needSound)
            {
                _landingSound.Value?.PlaySound();
            }

            return Task.WhenAll(showTasks);
        }

        /// <summary>
        /// Shows the value of each existing icon for one side, chosen by respin mode: left for
        /// BothLions and LeftLion, right for RightLion. In BothLions the right side is not shown
        /// here; ProcessStickyIconsAsync handles it afterwards through ShowStickyForSide.
        /// </summary>
        protected virtual async Task ShowIconsValueAsync(IList<IconIndex> icons, bool isRecovery, bool isRespinTrigger, CancellationToken token)
        {
            if (token.IsCancellationRequested) return;

            List<Task> showAsyncIconsTasks = new List<Task>();
            // Recovery reads the mode from the start-game response because no spin response has
            // been received in that state.
            Slot367RespinMode respinMode = isRecovery ? StartGameResponseProvider.Current.RespinMode : ResponseProvider.Current.RespinMode;

            if (!icons.IsNullOrEmpty())
            {
                await GameTimer.Wait(ShowPrizeDelay, FramePulse, token);
            }
            for (int index = 0; index < icons.Count; index++)
            {
                Evtero.Point position = icons[index].AsPoint();
                if (!StickyIconController.IsExists(position)) continue;

                Slot367StickyIconUiControl stickyIcon = StickyIconController.GetIcon<Slot367StickyIconUiControl>(position);

                if (respinMode == Slot367RespinMode.BothLions || respinMode == Slot367RespinMode.LeftLion)
                {
                    bool shouldTalkLeft = BoostIconsProvider.HasBoost(position, Slot367ScatPrizeSide.LeftPrize);
                    stickyIcon.SetCoinValue(Slot367ScatPrizeSide.LeftPrize, GetChipValueBySide(position, Slot367ScatPrizeSide.LeftPrize), TypeToIdMappingConfig.TypeToIdMapping, shouldTalkLeft);
                    showAsyncIconsTasks.Add(ShowIconWithDelayAync(stickyIcon, Slot367ScatPrizeSide.LeftPrize, isRecovery, isRespinTrigger, token, index * ShowIconDelay));
                    // The continue keeps a left-side icon from also entering the right-side check
                    // below.
                    continue;
                }

                if (respinMode == Slot367RespinMode.RightLion)
                {
                    bool shouldTalkRight = BoostIconsProvider.HasBoost(position, Slot367ScatPrizeSide.RightPrize);
                    stickyIcon.SetCoinValue(Slot367ScatPrizeSide.RightPrize, GetChipValueBySide(position, Slot367ScatPrizeSide.RightPrize), TypeToIdMappingConfig.TypeToIdMapping, shouldTalkRight);
                    showAsyncIconsTasks.Add(ShowIconWithDelayAync(stickyIcon, Slot367ScatPrizeSide.RightPrize, isRecovery, isRespinTrigger, token, index * ShowIconDelay));
                }
            }

            await Task.WhenAll(showAsyncIconsTasks);
        }

        /// <summary>
        /// Returns the chip's prize for a side, or 0 when there is no chip or the side has no
        /// entry. Values below the Mini jackpot mapping are multiplied by 1. Others are scaled by
        /// FeatureValue / LinesCount: for example, 1000 with FeatureValue 200 and LinesCount 20
        /// gives 1000 * 10 = 10000.
        /// </summary>
        protected long GetChipValueBySide(Evtero.Point iconPosition, Slot367ScatPrizeSide side)
        {
            long outValue = 0;
            _chipsValueProvider.GetChipValue(iconPosition, true)
                ?.PrizesByScatSide.TryGetValue(side, out outValue);

            long multiplier = outValue < TypeToIdMappingConfig.TypeToIdMapping[NamedJackpot.Mini] ? Multiplier : _betManagerProvider.BetManager.FeatureValue / _paramsConfig.LinesCount;

            return outValue * multiplier;
        }

        /// <summary>
        /// Outside recovery the icon waits its stagger delay first. On the trigger spin the reveal
        /// plays before the prize, so the value appears only after the icon turns.
        /// </summary>
        protected async Task ShowIconWithDelayAync(Slot367StickyIconUiControl stickyIcon, Slot367ScatPrizeSide side, bool isRecovery, bool isRespinTrigger, CancellationToken token, int delay)
        {
            if (!isRecovery)
            {
                await GameTimer.Wait(delay, FramePulse, token);
            }
            if (isRespinTrigger)
            {
                await stickyIcon.PlayRevealAsync(token);
            }
            await stickyIcon.ShowPrizeAsync(side, token);
        }

        /// <summary>
        /// Applies the static display for the respin mode to each listed icon, looking each icon up
        /// by its position.
        /// </summary>
        protected void ShowStickyStatic(List<IconIndex> icons, Slot367RespinMode respinMode, CancellationToken token)
        {
            foreach (IconIndex icon in icons)
            {
                Evtero.Point position = icon.AsPoint();
                Slot367StickyIconUiControl stickyIcon = StickyIconController.GetIcon<Slot367StickyIconUiControl>(position);
                if (_recoveryStaticTasks.ContainsKey(respinMode))
                    _recoveryStaticTasks[respinMode].Invoke(stickyIcon, position);
            }
        }

        /// <summary>
        /// Returns whichever list is longer, the provider's new-icon indexes or this processor's
        /// cache. A tie goes to the provider, so with a cache of 3 and a provider list of 2 the
        /// cache is used, and at 2 and 2 the provider's list is used.
        /// </summary>
        private IList<IconIndex> GetNewStickyIcons()
        {
            IList<IconIndex> icons = StickyIconsProvider.GetNewStickyIconsIndexes();
            return _newStickyIconsCache.Count > icons.Count ? _newStickyIconsCache : icons;
        }

        /// <summary>
        /// Unlike the animated paths, these static displays pass no boost flag to SetCoinValue.
        /// </summary>
        private void ShowBothStatic(Slot367StickyIconUiControl stickyIcon, Evtero.Point iconPosition)
        {
            stickyIcon.SetCoinValue(Slot367ScatPrizeSide.LeftPrize, GetChipValueBySide(iconPosition, Slot367ScatPrizeSide.LeftPrize), TypeToIdMappingConfig.TypeToIdMapping);
            stickyIcon.SetCoinValue(Slot367ScatPrizeSide.RightPrize, GetChipValueBySide(iconPosition, Slot367ScatPrizeSide.RightPrize), TypeToIdMappingConfig.TypeToIdMapping);
            stickyIcon.ShowPrizeBoth();
        }

        private void ShowLeftStatic(Slot367StickyIconUiControl stickyIcon, Evtero.Point iconPosition)
        {
            stickyIcon.SetCoinValue(Slot367ScatPrizeSide.LeftPrize, GetChipValueBySide(iconPosition, Slot367ScatPrizeSide.LeftPrize), TypeToIdMappingConfig.TypeToIdMapping);
            stickyIcon.ShowPrizeLeft();
        }

        private void ShowRightStatic(Slot367StickyIconUiControl stickyIcon, Evtero.Point iconPosition)
        {
            stickyIcon.SetCoinValue(Slot367ScatPrizeSide.RightPrize, GetChipValueBySide(iconPosition, Slot367ScatPrizeSide.RightPrize), TypeToIdMappingConfig.TypeToIdMapping);
            stickyIcon.ShowPrizeRight();
        }

        /// <summary>
        /// Disposing clears every sticky icon through the controller, the same as RemoveIcons.
        /// </summary>
        public void Dispose() => RemoveIcons();
    }
}
