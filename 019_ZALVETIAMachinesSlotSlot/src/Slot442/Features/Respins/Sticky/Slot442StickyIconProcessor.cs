/*
 * Drives the respin sticky-icon visuals. It takes positions from the sticky icon provider and
 * sticks UI controls over them through the sticky icon controller. It then sets credit values,
 * linked states and upgrade animations on those controls. Icons must be stuck before they can be
 * linked or given unlinked upgrades, because those steps skip positions the controller does not
 * report as existing. Each public method collects per-icon tasks or interval actions and awaits
 * them together, either through Task.WhenAll or as one sequenced action on the frame pulse. Sound
 * nodes are looked up in the sound scene on first use, and the respin reset indicator is replayed
 * after linking and during plus upgrades.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Actions;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Core;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Newtonsoft.Json;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Sticky
{
    public class Slot442StickyIconProcessor : ISlot442StickyIconProcessor
    {
        /// <summary>
        /// Pause of 500 ms appended after each checkpoint's actions in the upgrade sequence, so
        /// checkpoints play one after another with a gap.
        /// </summary>
        private const int UpgradeCheckpointDelay = 500;
        private const int UpgradeValueDelay = 200;

        /// <summary>
        /// Counter value replayed on the reset indicator after new links in Green respin mode.
        /// </summary>
        private const int GreenResetCounterValue = 3;
        /// <summary>
        /// Minimum counter value for Both mode; a higher current display value is kept instead of
        /// this one.
        /// </summary>
        private const int CombinedResetCounterValue = 5;

        /// <summary>
        /// Ids of control nodes in the sound scene; FindById resolves each one only when its Lazy
        /// is first read.
        /// </summary>
        private const string RsLinkingSoundControlNode = "rs_linking_sound";
        private const string RsUpgradeSoundControlNode = "rs_upgrade_sound";
        private const string RsScatterUpgradeSoundControlNode = "rs_scatter_upgrade_sound";

        /// <summary>
        /// Read after linking to get ReSpinModeId, which decides which reset indicator value is
        /// played.
        /// </summary>
        private readonly IResponseProvider<SpinResponse> _spinResponse;

        private readonly ICustomReSpinsResetIndicatorController _customReSpinsResetIndicatorController;
        private readonly IStickyIconController _stickyIconController;
        private readonly ISlot442StickyIconProvider _stickyIconProvider;
        private readonly ISlot442StickyIconAnimationProvider _stickyIconAnimationProvider;
        private readonly Slot442CreditValueProvider _creditValueProvider;
        private readonly Slot442MainConfig _mainConfig;

        private readonly IMultiReelEngineHelper _reelEngineHelper;
        private readonly IFramePulse _framePulse;

        /// <summary>
        /// Lazy, so the sound scene is searched when a sound first plays rather than at
        /// construction.
        /// </summary>
        private readonly Lazy<SoundPlayerNode> _rsLinkingSoundNode;
        private readonly Lazy<SoundPlayerNode> _rsUpgradeSoundNode;

        private readonly Lazy<SoundPlayerNode> _rsScatterUpgradeSoundNode;

        public Slot442StickyIconProcessor(
            ISlotSceneProvider slotSceneProvider,
            ISlot442StickyIconProvider stickyIconProvider,
            IStickyIconController stickyIconController,
            ISlot442StickyIconAnimationProvider stickyIconAnimationProvider,
            Slot442CreditValueProvider creditValueProvider,
            IFramePulse framePulse,
            Slot442MainConfig mainConfig,
            IMultiReelEngineHelper reelEngineHelper,
            ICustomReSpinsResetIndicatorController customReSpinsResetIndicatorController,
            IResponseProvider<SpinResponse> spinResponse)
        {
            _stickyIconProvider = stickyIconProvider;
            _stickyIconController = stickyIconController;
            _stickyIconAnimationProvider = stickyIconAnimationProvider;
            _creditValueProvider = creditValueProvider;
            _framePulse = framePulse;
            _mainConfig = mainConfig;
            _reelEngineHelper = reelEngineHelper;
            _customReSpinsResetIndicatorController = customReSpinsResetIndicatorController;
            _spinResponse = spinResponse;

            _rsLinkingSoundNode = new Lazy<SoundPlayerNode>(() =>
                slotSceneProvider.SoundScene.FindById<ControlNode>(RsLinkingSoundControlNode).ExtractSound());

            _rsUpgradeSoundNode = new Lazy<SoundPlayerNode>(() =>
                slotSceneProvider.SoundScene.FindById<ControlNode>(RsUpgradeSoundControlNode).ExtractSound());

            _rsScatterUpgradeSoundNode = new Lazy<SoundPlayerNode>(() =>
                slotSceneProvider.SoundScene.FindById<ControlNode>(RsScatterUpgradeSoundControlNode).ExtractSound());
        }

        /// <summary>
        /// On a fresh respin start, the view reels are rewritten with sticky icon ids before new
        /// icons are stuck. On recovery the reels are left as they are, and positions come from the
        /// start-game response through the provider.
        /// </summary>
        public Task AddInitialStickyIconsAsync(bool isRespinRecovery, CancellationToken token)
        {
            if (!isRespinRecovery)
            {
                _stickyIconProvider.ReplaceViewReelsWithStickyIconIds();
            }

            return AddNewStickyIconsAsync(token, isRespinRecovery);
        }

        /// <summary>
        /// Sticks a UI control on each new position and waits for all of them. Positions that
        /// already hold a sticky icon are skipped, so repeating the call does not stack controls.
        /// An empty position list returns a completed task at once.
        /// </summary>
        public Task AddNewStickyIconsAsync(CancellationToken token, bool isRespinRecovery = false)
        {
            var newStickyIcons = _stickyIconProvider.GetNewStickyIcons(isRespinRecovery);

            if (!newStickyIcons.Any())
            {
                return Task.CompletedTask;
            }

            var processTasks = new List<Task>();
            foreach (var iconPosition in newStickyIcons)
            {
                if (!_stickyIconController.IsExists(iconPosition))
                {
                    // Builds the IconIndex from the current view reels, with X as the reel and Y
                    // as the line, so the icon id at that cell is known.
                    var stickyIcon = _stickyIconProvider.GetStickyIcon(iconPosition.X, iconPosition.Y);
                    processTasks.Add(ProcessIconInfoAsync(stickyIcon, isRespinRecovery, token));
                }
            }

            return Task.WhenAll(processTasks);
        }

        /// <summary>
        /// Plus icons are found by scanning the view reels for respin plus icon ids, not from a
        /// response list. They are then stuck like other new icons, always in non-recovery mode.
        /// </summary>
        public Task AddNewPlusStickyIconsAsync(CancellationToken token)
        {
            var newPlusIcons = _stickyIconProvider.GetNewPlusStickyIcons();

            if (!newPlusIcons.Any())
            {
                return Task.CompletedTask;
            }

            var processTasks = new List<Task>();
            foreach (var plusIcon in newPlusIcons)
            {
                if (!_stickyIconController.IsExists(plusIcon.AsPoint()))
                {
                    processTasks.Add(ProcessIconInfoAsync(plusIcon, false, token));
                }
            }

            return Task.WhenAll(processTasks);
        }

        /// <summary>
        /// Switches already stuck icons to the linked state, plays the linking sound, waits for all
        /// link animations, and then may replay the reset indicator. Positions without a stuck
        /// control are skipped.
        /// </summary>
        public async Task SetLinkedStickyIconsAsync(
            bool isRespinRecovery,
            bool isBeginRespins,
            CancellationToken token)
        {
            var newLinkedStickyIcons = _stickyIconProvider.GetNewLinkedStickyIcons(isRespinRecovery);

            if (!newLinkedStickyIcons.Any())
            {
                return;
            }

            var linkedTasks = new List<Task>();
            foreach (var linkedIcon in newLinkedStickyIcons)
            {
                if (_stickyIconController.IsExists(linkedIcon.AsPoint()))
                {
                    linkedTasks.Add(LinkIconInfoAsync(linkedIcon, isRespinRecovery, token));
                }
            }

            // Recovery restores state silently, so the linking sound plays only on a live spin.
            if (!isRespinRecovery)
            {
                _rsLinkingSoundNode.Value.PlaySound();
            }

            await Task.WhenAll(linkedTasks);

            // The indicator is replayed only on a live respin that is not the first one, and only
            // when new plus previous linked positions do not cover every cell. Example: with 3
            // lines and 5 reels, 15 distinct linked positions count as a full field and no reset
            // plays.
            if (!isRespinRecovery && !isBeginRespins && !IsFullGamefield(false))
            {
                // The mode is compared as strings: the response id through ToString against the
                // mode's Value().
                if (_spinResponse.Current.ReSpinModeId.ToString() == Slot442ReSpinMode.Green.Value())
                {
                    await _customReSpinsResetIndicatorController.PlayResetIndicatorAsync(token, GreenResetCounterValue);
                }

                if (_spinResponse.Current.ReSpinModeId.ToString() == Slot442ReSpinMode.Both.Value())
                {
                    // Both mode replays at least 5; for example, a display value of 7 stays 7,
                    // while 2 becomes 5.
                    var combinedValue = _customReSpinsResetIndicatorController.CurrentDisplayValue >= CombinedResetCounterValue
                        ? _customReSpinsResetIndicatorController.CurrentDisplayValue
                        : CombinedResetCounterValue;

                    await _customReSpinsResetIndicatorController.PlayResetIndicatorAsync(token, combinedValue);
                }
            }
        }

        /// <summary>
        /// Counts the union of new and previous linked positions and compares it with LineCount ×
        /// ReelCount. Union drops entries that compare equal, so a position present in both lists
        /// is counted once.
        /// </summary>
        private bool IsFullGamefield(bool isRespinsRecovery)
        {
            return _stickyIconProvider
                .GetNewLinkedStickyIcons(isRespinsRecovery)
                .Union(_stickyIconProvider.GetPreviousLinkedStickyIcons(isRespinsRecovery))
                .Count() == _mainConfig.ParamsConfig.LineCount * _mainConfig.ParamsConfig.ReelCount;
        }

        /// <summary>
        /// Plays the upgrade animation on previously unlinked icons that still have a control. The
        /// upgrade sound plays once for the whole batch, after the tasks are started and before
        /// they are awaited.
        /// </summary>
        public Task UpgradeUnLinkedStickyIconsAsync(CancellationToken token)
        {
            var unLinkedStickyIcons = _stickyIconProvider.GetUpgradeableUnLinkedStickyIcons();

            if (unLinkedStickyIcons.Any() == false)
            {
                return Task.CompletedTask;
            }

            var unLinkedTasks = new List<Task>();
            foreach (var unLinkedIcon in unLinkedStickyIcons)
            {
                if (_stickyIconController.IsExists(unLinkedIcon.AsPoint()))
                {
                    unLinkedTasks.Add(UpgradeUnLinkedIconInfoAsync(unLinkedIcon, token));
                }
            }

            _rsUpgradeSoundNode.Value.PlaySound();

            return Task.WhenAll(unLinkedTasks);
        }

        /// <summary>
        /// Builds one sequence over all checkpoints matching the plus flag and runs it on the frame
        /// pulse. For each checkpoint, the surrounding upgrades play in parallel with the scatter
        /// upgrade sound. In plus mode, the plus award animation, icon removal and counter
        /// increment follow, and a 500 ms pause closes each checkpoint.
        /// </summary>
        public Task UpgradeStickyIconsAsync(bool isPlusUpgrade, CancellationToken token)
        {
            var checkpoints = _stickyIconProvider.GetUpgradeCheckpoints(isPlusUpgrade);

            if (!checkpoints.Any())
            {
                return Task.CompletedTask;
            }

            var upgradeTasks = new List<AbstractIntervalAction>();

            foreach (var checkpoint in checkpoints)
            {
                // Fetched for every checkpoint because the plus animation targets the checkpoint
                // icon itself.
                var checkpointStickyIcon = _stickyIconController.GetIcon<Slot442StickyIconUiControl>(checkpoint.CreditUpgradePosition);

                // Checkpoints with no upgrades skip the upgrade animation and sound, but still get
                // the plus steps and the delay.
                if (checkpoint.Upgrades.Any())
                {
                    upgradeTasks.Add(new ParallelInterval(ProcessCheckpoint(checkpoint),
                        _rsScatterUpgradeSoundNode.Value.GetPlaySoundAnimation()));
                }

                if (isPlusUpgrade)
                {
                    var plusAction = _stickyIconAnimationProvider.PlusAwardAction(checkpointStickyIcon);

                    var incrementCounterAction = new FuncIntervalAction(() =>
                    {
                        // Adds one to the indicator's current display value; for example, 2
                        // becomes 3.
                        _customReSpinsResetIndicatorController.PlayResetIndicator(_customReSpinsResetIndicatorController.CurrentDisplayValue + 1);
                    }, true);

                    var removeAction = new FuncIntervalAction(() =>
                    {
                        _stickyIconController.RemoveIcon(checkpoint.CreditUpgradePosition);
                    }, true);

                    // The order matters: the plus animation plays on the icon before it is
                    // removed, and the counter ticks after removal.
                    upgradeTasks.Add(new SequenceInterval(plusAction, removeAction, incrementCounterAction));
                }

                upgradeTasks.Add(new DelayAction(UpgradeCheckpointDelay));
            }

            // The whole checkpoint sequence runs as a single action, and the returned task is tied
            // to the token.
            return _framePulse.StartActionSafeAsync(new SequenceInterval(upgradeTasks.AddEmptyIfNone()), token)
                .WithCancellation(token);
        }

        /// <summary>
        /// Returns a parallel group with one surrounding-upgrade action per upgrade entry. If the
        /// checkpoint cell has no stuck control, the group is empty.
        /// </summary>
        private AbstractIntervalAction ProcessCheckpoint(Slot442CreditUpgradeCheckpointModel checkpoint)
        {
            var upgradeActions = new List<AbstractIntervalAction>();

            if (_stickyIconController.IsExists(checkpoint.CreditUpgradePosition))
            {
                var checkpointStickyIcon = _stickyIconProvider.GetStickyIcon(checkpoint.CreditUpgradePosition.X,
                    checkpoint.CreditUpgradePosition.Y);
                foreach (var upgrade in checkpoint.Upgrades)
                {
                    // The direction comes from the offset between the checkpoint cell and the
                    // upgraded cell.
                    upgradeActions.Add(GoldUpgradeIconAction(upgrade.IconIndex,
                        GetDirection(checkpointStickyIcon.AsPoint(), upgrade.IconIndex.AsPoint()),
                        upgrade.Value));
                }
            }

            return new ParallelInterval(upgradeActions);
        }

        /// <summary>
        /// Animates the already stuck upgraded icon with the credit value computed from the
        /// checkpoint multiplier.
        /// </summary>
        private AbstractIntervalAction GoldUpgradeIconAction(IconIndex upgradedCreditIconIndex,
            string direction,
            double creditMultiplier)
        {
            var upgradedCreditIcon = _stickyIconController.GetIcon<Slot442StickyIconUiControl>(upgradedCreditIconIndex.AsPoint());

            return _stickyIconAnimationProvider.SurroundingUpgradeAction(
                upgradedCreditIcon,
                upgradedCreditIconIndex,
                direction,
                _creditValueProvider.GetCheckpointCreditValue(creditMultiplier));
        }

        public void RemoveIcons()
        {
            _stickyIconController.RemoveIcons();
        }

        /// <summary>
        /// Works on the control already stuck at this position; the credit value written is
        /// computed from the icon's drawable id.
        /// </summary>
        private Task UpgradeUnLinkedIconInfoAsync(IconIndex iconIndex, CancellationToken token)
        {
            var stickyIconUiControl = _stickyIconController.GetIcon<Slot442StickyIconUiControl>(iconIndex.AsPoint());

            // Runs in parallel with the upgrade animation; the new credit value is set after
            // the 200 ms delay.
            var upgradeAction = new ParallelInterval(
                _stickyIconAnimationProvider.UpgradeAction(stickyIconUiControl),
                new SequenceInterval(
                    new DelayAction(UpgradeValueDelay),
                    new FuncIntervalAction(() =>
                    {
                        _stickyIconAnimationProvider.SetCreditValue(
                            stickyIconUiControl,
                            _creditValueProvider.GetCreditValue(iconIndex.DrawableIndex));
                    }, true)));

            return _framePulse.StartActionSafeAsync(upgradeAction, token).WithCancellation(token);
        }

        /// <summary>
        /// On recovery the linked state is set without playing the animation.
        /// </summary>
        private Task LinkIconInfoAsync(IconIndex iconIndex, bool isRespinRecovery, CancellationToken token)
        {
            var stickyIconUiControl = _stickyIconController.GetIcon<Slot442StickyIconUiControl>(iconIndex.AsPoint());

            return _stickyIconAnimationProvider.SetLinkedAsync(stickyIconUiControl,
                isPlayAnimation: !isRespinRecovery,
                token);
        }

        /// <summary>
        /// Sticks a control keyed by the icon id and gives credit and upgrade icons an initial
        /// credit value. It then sets the static view and blanks the underlying reel entity, so
        /// only the sticky control is visible.
        /// </summary>
        private async Task ProcessIconInfoAsync(IconIndex iconIndex, bool isRespinRecovery, CancellationToken token)
        {
            var iconId = iconIndex.DrawableIndex;
            var iconPosition = iconIndex.AsPoint();

            var iconControl = await _stickyIconController.StickAsync<Slot442StickyIconUiControl>(iconId.ToString(),
                iconPosition,
                token: token);

            if (CanHaveCreditValue(iconId))
            {
                _stickyIconAnimationProvider.SetCreditValue(iconControl,
                _creditValueProvider.GetInitialCreditValue(iconId, isRespinRecovery));
            }

            _stickyIconAnimationProvider.SetStatic(iconControl, iconIndex);

            // Replace original icon with empty icon. Show only sticky icon
            var reelEngine = _reelEngineHelper.GetEngine(iconPosition);

            reelEngine.GetForceStopedEntity(0, 0)
                .Set(reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex), _mainConfig.Icons.EmptyIconId);
        }

        /// <summary>
        /// True when the id is among the configured credit icons or upgrade icons; any other id
        /// gets no credit value.
        /// </summary>
        private bool CanHaveCreditValue(int iconId)
        {
            return _mainConfig.Icons.CreditIcons.Any(x => x == iconId) ||
                   _mainConfig.Icons.UpgradeIcons.Any(x => x == iconId);
        }

        /// <summary>
        /// Looks up the (from − to) offset in the configured direction map; for example, from (2,1)
        /// to (3,1) gives (-1,0). Offsets missing from the map return string.Empty.
        /// </summary>
        private string GetDirection(Point from, Point to)
        {
            var diffX = from.X - to.X;
            var diffY = from.Y - to.Y;
            if (!_mainConfig.StickyConfig.UpgradeDirections.TryGetValue((diffX, diffY), out var direction))
            {
                return string.Empty;
            }

            return direction.Value();
        }
    }
}
