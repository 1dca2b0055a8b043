/*
 * Plays the respin collect step for one prize side. The current spin response lists collect icons,
 * and each icon on the requested side gathers the values of the sticky chips it names. For each
 * collect icon, the chip animations run in sequence alongside a lion puff-up on that side's bowl.
 * After each chip, the collect icon shows a running total. Chip values become coin amounts through
 * the bet per line, or jackpot amounts through the popup controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Popups.Jackpots;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions;
using ZALVETIA.Machines.Slot.Slot.Slot414.Models;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot367.Conditions;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Collect
{
    public class Slot414CollectFlowController : ISlot414CollectFlowController
    {
        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<SpinResponse> _genericResponseProvider;
        private readonly IStickyIconController _stickyIconController;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMappingConfig;
        private readonly IFramePulse _framePulse;
        /// <summary>
        /// Keyed by each processor's IsFreeSpins flag, so one processor serves normal play and one
        /// serves free spins; CollectIconAsync picks one by the current mode.
        /// </summary>
        private readonly Dictionary<bool, ISlot414LionsProcessor> _lionsProcessors;
        private readonly Slot367ProgressionConfig _progressionConfig;
        private readonly IBetManagerProvider _betManagerProvider;
        private readonly Slot367ParamsConfig _paramsConfig;
        private readonly ISlot367StickyIconProvider _stickyIconProvider;
        private readonly Slot367JackpotPopupController _popupController;
        private readonly IResponseCondition<SpinResponse> _isFreeSpinsCondition;
        private readonly ICondition _isReSpinUpgrade;

        public Slot414CollectFlowController(IResponseProvider<Slot367MaasSpinModel> responseProvider,
                                            IResponseProvider<SpinResponse> genericResponseProvider,
                                            IStickyIconController stickyIconController,
                                            IJackpotTypeToIdMappingConfig typeToIdMappingConfig,
                                            IFramePulse framePulse,
                                            IList<ISlot414LionsProcessor> lionsProcessors,
                                            Slot367ProgressionConfig progressionConfig,
                                            IBetManagerProvider betManagerProvider,
                                            Slot367ParamsConfig paramsConfig,
                                            ISlot367StickyIconProvider stickyIconProvider,
                                            IConditionProvider conditionProvider,
                                            Slot367JackpotPopupController popupController)
        {
            _responseProvider = responseProvider;
            _genericResponseProvider = genericResponseProvider;
            _stickyIconController = stickyIconController;
            _typeToIdMappingConfig = typeToIdMappingConfig;
            _framePulse = framePulse;
            // ToDictionary throws ArgumentException if two processors report the same IsFreeSpins
            // value. If no processor exists for the current mode, the later lookup throws
            // KeyNotFoundException.
            _lionsProcessors = lionsProcessors.ToDictionary(x => x.IsFreeSpins);
            _progressionConfig = progressionConfig;
            _betManagerProvider = betManagerProvider;
            _paramsConfig = paramsConfig;
            _stickyIconProvider = stickyIconProvider;
            _popupController = popupController;
            _isFreeSpinsCondition = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinsMode");
            _isReSpinUpgrade = conditionProvider.GetCondition<ICondition>(Slot367ConditionConstants.IsRespinUpgrade);
        }

        public async Task CollectIconsAsync(Slot367ScatPrizeSide side, CancellationToken token)
        {
            List<Slot414CollectIconModel> collectIconModels = _responseProvider.Current.CollectIcons;

            // When the response has no collect icons there is nothing to animate, so the task
            // completes at once.
            if (collectIconModels.IsNullOrEmpty())
            {
                return;
            }

            IEnumerable<Slot414CollectIconModel> iconModels = collectIconModels.Where(x => x.Side == side);

            // Each collect icon is awaited before the next one starts, so icons on the same side
            // animate one after another rather than together.
            foreach (Slot414CollectIconModel responseModel in iconModels)
            {
                await CollectIconAsync(responseModel, token);
            }
        }

        private Task CollectIconAsync(Slot414CollectIconModel collectIcon, CancellationToken token)
        {
            // Free-spin mode is judged from the current and previous generic responses, and it
            // selects which lion processor plays the bowl animation.
            bool isFreeSpins = _isFreeSpinsCondition.IsSatisfied(_genericResponseProvider.Current, _genericResponseProvider.Previous);
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            Slot367StickyIconUiControl collectIconControl = _stickyIconController.GetIcon<Slot367StickyIconUiControl>(collectIcon.Position);

            long valuePerSpin = 0;

            foreach (var collectedIconChip in collectIcon.CollectedIconWithSides)
            {
                // Chips whose position holds no sticky icon are skipped and add nothing to the
                // total.
                if (!_stickyIconController.IsExists(collectedIconChip.Position))
                {
                    continue;
                }

                Slot367StickyIconUiControl stickyIcon = _stickyIconController.GetIcon<Slot367StickyIconUiControl>(collectedIconChip.Position);

                var value = ApplyMultiplier(collectedIconChip.Value);
                // This is the running total the collect icon shows after this chip: with chip
                // values 20 and 50, the collect icon displays 20, then 70.
                var totalValue = valuePerSpin + value;

                // Each pair first marks the chip as collected and then updates the collect icon,
                // so the displayed total rises chip by chip.
                actions.Add(new SeriesAction(UpgradeIconBySide(stickyIcon, collectIcon.Side),
                            UpgradeCollectIconBySide(collectIconControl, collectIcon.Side, totalValue)));

                valuePerSpin += value;
            }

            // The bowl key follows the side: LeftPrize uses the left bowl, and any other side uses
            // the right bowl.
            AbstractIntervalAction lionsAnimation = _lionsProcessors[isFreeSpins].LionPuffUp(
                collectIcon.Side == Slot367ScatPrizeSide.LeftPrize ? _progressionConfig.LeftBowlKey : _progressionConfig.RightBowlKey, true);

            // The lion animation runs alongside the whole chip sequence rather than before or
            // after it.
            ParallelInterval parallelInterval = new ParallelInterval(
                lionsAnimation,
                new SeriesAction(actions)
            );

            return _framePulse.StartActionSafeAsync(parallelInterval, token).WithCancellation(token);
        }

        private AbstractIntervalAction UpgradeIconBySide(Slot367StickyIconUiControl stickyIcon, Slot367ScatPrizeSide side)
        {
            // The collected animation gets a true flag only when the icon newly landed at its
            // current position and the respin upgrade condition is not met.
            return stickyIcon.ShowCollected(side, _stickyIconProvider.IsNewLandedIcon(stickyIcon.CurrentPosition) && !_isReSpinUpgrade.IsSatisfied());
        }

        private AbstractIntervalAction UpgradeCollectIconBySide(Slot367StickyIconUiControl stickyIcon, Slot367ScatPrizeSide side, long value)
        {
            // Setting the value inside a FuncIntervalAction defers it until the sequence reaches
            // this step, so the number changes in step with the animation rather than when the
            // actions are built.
            return new SeriesAction(
                new FuncIntervalAction(() => stickyIcon.SetCoinValue(side, value, _typeToIdMappingConfig.TypeToIdMapping)),
                stickyIcon.ShowValueAfterCollect(side)
            );
        }

        /// <summary>
        /// Turns a chip value into a payout: values up to the Mini id become that jackpot's amount,
        /// and other values are multiplied by the bet per line.
        /// </summary>
        private long ApplyMultiplier(long chipValue)
        {
            // Chip values at or below the id mapped to the Mini jackpot are read as jackpot ids; any
            // other value counts as a coin multiplier.
            bool isJackpot = chipValue <= _typeToIdMappingConfig.TypeToIdMapping[NamedJackpot.Mini];
            // The result is stored in a long, so both operands are integral and the division
            // truncates. A feature value of 500 over 25 lines gives 20, and chip 3 then pays 60. A
            // LinesCount of zero throws DivideByZeroException.
            long betValuePerLine = _betManagerProvider.BetManager.FeatureValue / _paramsConfig.LinesCount;
            return isJackpot ? _popupController.GetJackpotValue((int)chipValue) : chipValue * betValuePerLine;
        }
    }
}
