/*
 * Animates the sticky-icon boost for one prize side during respins. BoostIconsAsync returns early
 * when the current spin model has no upgrade steps. Otherwise UpgradeForSideAsync starts one
 * staggered set-value-and-boost animation per existing icon for that side and runs them alongside
 * the lion puff-up for that side's bowl. Only after all of them finish does
 * ShowValueAfterBoosterIcon reveal the final values on the booster icons. Every displayed value
 * goes through ApplyMultiplier, which scales values at or above the Minor jackpot threshold by the
 * bet's feature value per line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot367.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions;
using Evtero;
using Evtero.Ext;
using static Evtero.Ext.Utils.RandomUtils;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky
{
    public class Slot414StickyIconBoostFlowController : ISlot367StickyIconBoostFlowController
    {
        /// <summary>
        /// Stagger step between icon upgrades: the icon scheduled at index n waits n times this
        /// before it starts.
        /// </summary>
        private const int ShowIconBoostDelay = 400;
        /// <summary>
        /// Extra wait added both before and after an upgrade whose icon sits at the same position
        /// as the icon scheduled just before it, so the two animations on one spot don't overlap.
        /// </summary>
        private const int ShowIconBoostMaxDelayOffset = 500;
        /// <summary>
        /// Multiplier for values below the Minor threshold, which leaves them unchanged.
        /// </summary>
        private const int Multiplying = 1;
        private const int CollectPrizeShowDelay = 1000;

        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<SpinResponse> _genericResponseProvider;
        private readonly IStickyIconController _stickyIconController;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMappingConfig;
        private readonly IFramePulse _framePulse;
        /// <summary>
        /// Keyed by each processor's IsFreeSpins flag, so at most one processor exists per mode.
        /// </summary>
        private readonly Dictionary<bool, ISlot414LionsProcessor> _lionsProcessors;
        private readonly Slot367ProgressionConfig _progressionConfig;
        private readonly ISlot367ChipsValueProvider _chipsValueProvider;
        private readonly IBetManagerProvider _betManagerProvider;
        private readonly Slot367ParamsConfig _paramsConfig;
        private readonly ISlot367StickyIconProvider _stickyIconProvider;
        private readonly IResponseCondition<SpinResponse> _isFreeSpinsCondition;
        private readonly ICondition _isReSpinUpgrade;
        
        public Slot414StickyIconBoostFlowController(
            IResponseProvider<Slot367MaasSpinModel> responseProvider,
            IResponseProvider<SpinResponse> genericResponseProvider,
            IStickyIconController stickyIconController,
            IJackpotTypeToIdMappingConfig typeToIdMappingConfig,
            IFramePulse framePulse,
            IList<ISlot414LionsProcessor> lionsProcessors,
            Slot367ProgressionConfig progressionConfig,
            ISlot367ChipsValueProvider chipsValueProvider,
            IBetManagerProvider betManagerProvider,
            Slot367ParamsConfig paramsConfig,
            ISlot367StickyIconProvider stickyIconProvider,
            IConditionProvider conditionProvider)
        {
            _responseProvider = responseProvider;
            _genericResponseProvider = genericResponseProvider;
            _stickyIconController = stickyIconController;
            _typeToIdMappingConfig = typeToIdMappingConfig;
            _framePulse = framePulse;
            // ToDictionary throws if two processors report the same IsFreeSpins value.
            _lionsProcessors = lionsProcessors.ToDictionary(x => x.IsFreeSpins);
            _progressionConfig = progressionConfig;
            _chipsValueProvider = chipsValueProvider;
            _betManagerProvider = betManagerProvider;
            _paramsConfig = paramsConfig;
            _stickyIconProvider = stickyIconProvider;
            _isFreeSpinsCondition =
                conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinsMode");
            _isReSpinUpgrade = conditionProvider.GetCondition<ICondition>(Slot367ConditionConstants.IsRespinUpgrade);
        }


        public async Task BoostIconsAsync(Slot367ScatPrizeSide side, CancellationToken token)
        {
            // Guards the whole flow, so neither the lion puff-up nor the value reveal runs when
            // there are no upgrade steps at all.
            if (_responseProvider.Current.StickyIconsUpgradeSteps.IsNullOrEmpty())
                return;

            await UpgradeForSideAsync(side, token);
        }


        private async Task UpgradeIconBySideAsync(
            Slot367StickyIconUiControl stickyIcon,
            Slot367ScatPrizeSide side,
            long value,
            int delay,
            int delayOffset,
            CancellationToken token)
        {
            // The first wait covers the stagger plus any same-position shift; the coin value is
            // set only after it, so the new value appears together with the boost animation.
            await GameTimer.Wait(delay + delayOffset, _framePulse, token);
            stickyIcon.SetCoinValue(side, value, _typeToIdMappingConfig.TypeToIdMapping, false, false);
            // The icon is flagged as newly landed only when the provider says so and the
            // respin-upgrade condition is not satisfied.
            await stickyIcon.ShowBoostedAsync(side,
                _stickyIconProvider.IsNewLandedIcon(stickyIcon.CurrentPosition) && !_isReSpinUpgrade.IsSatisfied(),
                token);
            // The trailing wait lengthens this task by the same shift, which delays Task.WhenAll
            // in UpgradeForSideAsync.
            await GameTimer.Wait(delayOffset, _framePulse, token);
        }

        private async Task UpgradeForSideAsync(Slot367ScatPrizeSide side, CancellationToken token)
        {
            // Picks the lions processor for the puff-up, evaluated from the current and previous
            // generic spin responses.
            var isFreeSpins = _isFreeSpinsCondition.IsSatisfied(_genericResponseProvider.Current, _genericResponseProvider.Previous);

            var tasks = new List<Task>();
            // Steps for the other side are ignored; if none match, the method returns without the
            // lion puff-up or the value reveal.
            var steps = _responseProvider.Current.StickyIconsUpgradeSteps.Where(s => s.Side == side).ToList();

            if (steps.IsNullOrEmpty())
                return;

            // Counts scheduled icons across all steps, so the stagger runs over the whole side.
            // Example: the third scheduled icon (index 2) waits 800; at the same position as the
            // previous icon it waits 1300 before and 500 after.
            var index = 0;
            Slot367StickyIconUiControl prevIcon = null;
            foreach (var step in steps)
            {
                // Keys are icon positions, visited in the order Randomize yields.
                foreach (var updgradeStep in step.UpgradeSteps.Randomize())
                {
                    // Positions without a sticky icon are skipped; they take no index and leave
                    // prevIcon unchanged.
                    if (!_stickyIconController.IsExists(updgradeStep.Key))
                        continue;

                    var currentIcon = _stickyIconController.GetIcon<Slot367StickyIconUiControl>(updgradeStep.Key);

                    // Positions are compared by X and Y.
                    var shiftValue = prevIcon != null && prevIcon.CurrentPosition.X == currentIcon.CurrentPosition.X &&
                                     prevIcon.CurrentPosition.Y == currentIcon.CurrentPosition.Y
                        ? ShowIconBoostMaxDelayOffset
                        : 0;

                    prevIcon = currentIcon;
                    tasks.Add(UpgradeIconBySideAsync(currentIcon, side, ApplyMultiplier(updgradeStep.Value),
                        index * ShowIconBoostDelay, shiftValue, token));
                    index++;
                }
            }

            // The bowl key is chosen by side: LeftPrize uses the left bowl and any other side uses
            // the right. The puff-up runs concurrently with the icon tasks.
            tasks.Add(_framePulse.StartActionSafeAsync(_lionsProcessors[isFreeSpins].LionPuffUp(side == Slot367ScatPrizeSide.LeftPrize
                        ? _progressionConfig.LeftBowlKey
                        : _progressionConfig.RightBowlKey, true), token)
                    .WithCancellation(token));

            await Task.WhenAll(tasks);

            await ShowValueAfterBoosterIcon(side, token);
        }

        private async Task ShowValueAfterBoosterIcon(Slot367ScatPrizeSide side, CancellationToken token)
        {
            foreach (var boostIconNode in _responseProvider.Current.BoostIconsModels)
            {
                var boosterIcon =
                    _stickyIconController.GetIcon<Slot367StickyIconUiControl>(boostIconNode.Position);
                // Computed before the skip check below, so it is also looked up for icons that are
                // then skipped.
                var value = GetChipValueBySide(boostIconNode.Position, side);

                // Models with no icon at their position, or that don't list this side, are passed
                // over.
                if (boosterIcon == null || !boostIconNode.Sides.Contains(side))
                {
                    continue;
                }

                // A null CollectIcons list counts as not a collect icon.
                var isCollectIcon = _responseProvider.Current.CollectIcons?.Any(x =>
                    x.Position.Equals(boosterIcon.CurrentPosition) && x.Side == side) ?? false;

                // A collect icon gets the value with the last SetCoinValue flag set to true, shows
                // both prizes and pauses CollectPrizeShowDelay. It skips the after-boost
                // animation.
                if (isCollectIcon)
                {
                    boosterIcon.SetCoinValue(side, value, _typeToIdMappingConfig.TypeToIdMapping, false, true);
                    await boosterIcon.ShowPrizeBothAsync(side, token);
                    await GameTimer.Wait(CollectPrizeShowDelay, _framePulse, token).WithCancellation(token);
                    continue;
                }

                boosterIcon.SetCoinValue(side, value, _typeToIdMappingConfig.TypeToIdMapping, false, false);
                await boosterIcon.ShowValueAfterBoostAsync(side, token);

                // LeftPrize shows only the left prize; any other side shows both.
                if (side == Slot367ScatPrizeSide.LeftPrize)
                {
                    boosterIcon.ShowPrizeLeft();
                }
                else
                {
                    boosterIcon.ShowPrizeBoth();
                }
            }
        }

        /// <summary>
        /// Returns 0 when the provider gives no chip values or none for this side; zero stays zero
        /// after ApplyMultiplier.
        /// </summary>
        private long GetChipValueBySide(Point iconPosition, Slot367ScatPrizeSide side)
        {
            var value = 0L;

            var chipValues = _chipsValueProvider.GetChipValue(iconPosition, true, false);

            chipValues?.PrizesByScatSide.TryGetValue(side, out value);

            return ApplyMultiplier(value);
        }

        private long ApplyMultiplier(long chipValue)
        {
            // Example: with FeatureValue 500 and LinesCount 50, a value at or above the Minor
            // mapping is multiplied by 10, while a value below it is returned as is.
            var multiplier = chipValue < _typeToIdMappingConfig.TypeToIdMapping[NamedJackpot.Minor]
                ? Multiplying
                : _betManagerProvider.BetManager.FeatureValue / _paramsConfig.LinesCount;

            return chipValue * multiplier;
        }
    }
}
