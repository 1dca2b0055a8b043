/*
 * Plays the end of a re-spin round. It can show a jackpot popup and a footer total first. Then,
 * for each lion side, it shows a win box and a roar, and plays one trail per position of the first
 * configured cash icon, moving that chip's prize into the win box. Last, it animates the footer to
 * the accumulated win. Progress is kept in four flags and _currentTaskIndex, which the normal path
 * and the forced path share. When an OperationCanceledException interrupts the per-side steps,
 * EndFlowForcedAsync finishes only what was not yet marked done, starting all remaining trails at
 * once and without jackpot popups. The finally block updates the footer and then clears the flags
 * for the next flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.SkippableToken;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Popups.Jackpots;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails.WinBoxes;
using Evtero;
using Slots.Common.Helpers;
using Point = Evtero.Point;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins
{
    public class Slot414ReSpinEndFlowController : ISlot414ReSpinEndFlowController
    {
        /// <summary>
        /// Position in the icon list of the next icon whose prize still has to reach the win box.
        /// AddTrailsTasks, AddPrizeAsync and AddTrailsForcedAsync all share it, so the forced path
        /// resumes where the normal loop stopped. Only a trail loop that runs to its end resets it
        /// to 0.
        /// </summary>
        private int _currentTaskIndex;
        /// <summary>
        /// Set once a side's win box has been shown, or in a one-lion mode right after the box
        /// finishes; EndFlowForcedAsync reads these so it does not show a box twice.
        /// </summary>
        private bool _leftWinBoxPlayed;
        private bool _rightWinBoxPlayed;
        /// <summary>
        /// Set only in the BothLions path after a side's trail loop ends; while a side's flag is
        /// false, the forced path replays that side's trails.
        /// </summary>
        private bool _leftTasksCompleted;
        private bool _rightTasksCompleted;

        /// <summary>
        /// Keyed by IsFreeSpins, so there is at most one processor per value. ToDictionary throws
        /// on a duplicate key, and the lookup in PlayFlowAsync throws if no processor has the
        /// needed value.
        /// </summary>
        private readonly IReadOnlyDictionary<bool, ISlot414LionsProcessor> _lionsProcessors;
        private readonly ISlot414ReSpinWinBoxProcessor _winBoxProcessor;
        /// <summary>
        /// Keyed by IsExtendedGrid; AddPrizeAsync picks from it with the response's
        /// IsReSpinFromFreeSpin value.
        /// </summary>
        private readonly IReadOnlyDictionary<bool, ISlot414TrailWinBoxProcessor> _trailsWinBoxProcessors;
        private readonly IResponseProvider<Slot367MaasSpinModel> _maasResponseProvider;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly Slot367IconsConfig _iconsConfig;
        private readonly IJackpotTypeToIdMappingConfig _typeToIdMappingConfig;
        private readonly ISlot367ChipsValueProvider _chipsValueProvider;
        private readonly Slot367JackpotPopupController _popupController;
        private readonly IFooterWinAmountController _footerWinAmountController;
        private readonly ISlot414FooterTrailProcessor _footerTrailController;
        private readonly IBetManagerProvider _betManagerProvider;
        private readonly Slot367ParamsConfig _paramsConfig;
        private readonly IFramePulse _framePulse;
        private readonly IStickyIconController _stickyIconController;
        private readonly Slot414MainConfig _mainConfig;
        private readonly SlotSkippableTokenProvider _skippableTokenProvider;
        private readonly IResponseCondition<SpinResponse> _isReSpinsCondition;
        private readonly IResponseCondition<SpinResponse> _isFreeSpinsCondition;

        public Slot414ReSpinEndFlowController(
            IList<ISlot414LionsProcessor> lionsProcessors,
            ISlot414ReSpinWinBoxProcessor winBoxProcessor,
            IList<ISlot414TrailWinBoxProcessor> trailsWinBoxProcessors,
            IResponseProvider<Slot367MaasSpinModel> maasResponseProvider,
            IResponseProvider<SpinResponse> spinResponseProvider,
            Slot367IconsConfig iconsConfig,
            IJackpotTypeToIdMappingConfig typeToIdMappingConfig,
            ISlot367ChipsValueProvider chipsValueProvider,
            Slot367JackpotPopupController popupController,
            ISlot414FooterTrailProcessor footerTrailController,
            IBetManagerProvider betManagerProvider,
            Slot367ParamsConfig paramsConfig,
            IFooterWinAmountController footerWinAmountController,
            IFramePulse framePulse,
            IStickyIconController stickyIconController,
            Slot414MainConfig mainConfig,
            IConditionProvider conditionProvider,
            SlotSkippableTokenProvider skippableTokenProvider)
        {
            _lionsProcessors = lionsProcessors.ToDictionary(x => x.IsFreeSpins);
            _winBoxProcessor = winBoxProcessor;
            _trailsWinBoxProcessors = trailsWinBoxProcessors.ToDictionary(x => x.IsExtendedGrid);
            _maasResponseProvider = maasResponseProvider;
            _iconsConfig = iconsConfig;
            _typeToIdMappingConfig = typeToIdMappingConfig;
            _chipsValueProvider = chipsValueProvider;
            _popupController = popupController;
            _footerTrailController = footerTrailController;
            _betManagerProvider = betManagerProvider;
            _paramsConfig = paramsConfig;
            _footerWinAmountController = footerWinAmountController;
            _framePulse = framePulse;
            _stickyIconController = stickyIconController;
            _mainConfig = mainConfig;
            _skippableTokenProvider = skippableTokenProvider;
            _spinResponseProvider = spinResponseProvider;
            // Both conditions are fetched once by name and evaluated at the start of each flow
            // against the current and previous spin responses.
            _isReSpinsCondition = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsReSpins");
            _isFreeSpinsCondition = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinsMode");
        }

        /// <summary>
        /// Runs the whole end flow for the current response: the jackpot part first, then the
        /// per-side steps in the switch, then the footer in the finally block.
        /// </summary>
        public async Task PlayFlowAsync(CancellationToken token)
        {
            var isFreeSpins = _isFreeSpinsCondition.IsSatisfied(_spinResponseProvider.Current, _spinResponseProvider.Previous);
            var isReSpins = _isReSpinsCondition.IsSatisfied(_spinResponseProvider.Current, _spinResponseProvider.Previous);
            var reSpinMode = _maasResponseProvider.Current.RespinMode;
            var leftTasks = new List<Task>();
            var rightTasks = new List<Task>();
            var icons = GetIcons();
            // A missing social jackpot counts as 0, which skips the popup block.
            var jackpotPrize = _maasResponseProvider.Current.SocialJackpot?.JackpotWin ?? 0d;
            var finalPrize = 0L;

            // During free spins the jackpot footer total builds on the previous response's
            // accumulated win; otherwise it starts from 0. Example: a previous AccumulatedWin of
            // 500 and a JackpotWin of 2000 set the footer to 2500.
            if (_maasResponseProvider.Current.TotalFreeSpinCount > 0 && _maasResponseProvider.Previous != null)
            {
                finalPrize = _maasResponseProvider.Previous.AccumulatedWin;
            }

            // This block sits outside the try, so a cancellation here is not caught and does not
            // reach the forced path.
            if (jackpotPrize > 0)
            {
                var jackpotId = _typeToIdMappingConfig.TypeToIdMapping[NamedJackpot.Jackpot];
                var totalPrize = finalPrize + jackpotPrize;
                await _popupController.AddJackpotPopupAsync(jackpotId, token);
                await _footerWinAmountController.SetAmountAsync((long)totalPrize, _mainConfig.GeneralConfig.WinFooterAnimationDuration, token).WithCancellation(token);
            }

            try
            {
                switch (reSpinMode)
                {
                    // The sides run one after the other: the left box, roar and trails finish
                    // before the right side starts, and the flags record each finished step for
                    // the forced path.
                    case Slot367RespinMode.BothLions:
                        leftTasks.Add(_winBoxProcessor.ShowWinBoxAsync(false, Slot367RespinMode.LeftLion, token));
                        // The flag is set on a thread-pool task next to the box instead of after
                        // it, so it can read true while the box is still showing.
                        leftTasks.Add(Task.Run(() => _leftWinBoxPlayed = true, token));
                        // GetLionRoarActions is called here, when the argument is evaluated;
                        // AddTaskWithDelay only delays awaiting the returned task by
                        // StepFlowDelay.
                        leftTasks.Add(AddTaskWithDelay(_lionsProcessors[isFreeSpins].GetLionRoarActions(Slot367RespinMode.LeftLion, token, isReSpins), token));

                        await Task.WhenAll(leftTasks);
                        // The trails run as LeftLion, not BothLions, so this pass moves only each
                        // icon's left prize.
                        await AddTrailsTasks(icons, Slot367RespinMode.LeftLion, token);

                        // Reached only when the left trails finished, which left _currentTaskIndex
                        // at 0, so the right pass starts from the first icon.
                        _leftTasksCompleted = true;
                        rightTasks.Add(_winBoxProcessor.ShowWinBoxAsync(false, Slot367RespinMode.RightLion, token));
                        rightTasks.Add(Task.Run(() => _rightWinBoxPlayed = true, token));
                        rightTasks.Add(AddTaskWithDelay(_lionsProcessors[isFreeSpins].GetLionRoarActions(Slot367RespinMode.RightLion, token, isReSpins), token));

                        await Task.WhenAll(rightTasks);
                        await AddTrailsTasks(icons, Slot367RespinMode.RightLion, token);
                        _rightTasksCompleted = true;
                        break;
                    default:
                        // Every single-lion mode takes this branch; unlike the BothLions path, the
                        // roar gets false for isReSpins.
                        leftTasks.Add(_winBoxProcessor.ShowWinBoxAsync(false, reSpinMode, token));
                        leftTasks.Add(AddTaskWithDelay(_lionsProcessors[isFreeSpins].GetLionRoarActions(reSpinMode, token, false), token));

                        await Task.WhenAll(leftTasks);
                        // The shown box is marked before the trails, so the forced path does not
                        // show it again.
                        _leftWinBoxPlayed = true;
                        _rightWinBoxPlayed = true;
                        await AddTrailsTasks(icons, reSpinMode, token);
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                // Any OperationCanceledException from the switch ends up here, including one
                // raised through the skippable token inside AddTrailsTasks. The forced path then
                // uses the flags and _currentTaskIndex to finish only the remaining steps.
                await EndFlowForcedAsync(icons, reSpinMode, token);
            }
            finally
            {
                // After FooterUpdateDelay, the footer count-up to the current AccumulatedWin and
                // the footer trails run together.
                await GameTimer.Wait(_mainConfig.GeneralConfig.FooterUpdateDelay, _framePulse, token);
                var footerCoinUpdateTask = ShowFooterCoinsUpdateAsync(_maasResponseProvider.Current.AccumulatedWin, token);
                var trailTask = _footerTrailController.PlayTrailsAsync(reSpinMode, token);
                await Task.WhenAll(footerCoinUpdateTask, trailTask);
                await GameTimer.Wait(_mainConfig.GeneralConfig.EndFlowDelay, _framePulse, token);
                // Clearing the flags lets the next flow start fresh; the trail loops reset
                // _currentTaskIndex instead.
                _leftWinBoxPlayed = false;
                _rightWinBoxPlayed = false;
                _leftTasksCompleted = false;
                _rightTasksCompleted = false;
            }
        }

        /// <summary>
        /// Plays one trail per icon, one icon at a time, from _currentTaskIndex to the end of the
        /// list. The prize awaits run on a skippable token; if it cancels them, the loop is left
        /// with _currentTaskIndex at the position reached.
        /// </summary>
        private async Task AddTrailsTasks(List<IconIndex> iconIndexes, Slot367RespinMode reSpinMode, CancellationToken token)
        {
            await GameTimer.Wait(_mainConfig.GeneralConfig.WinFooterAnimationDuration, _framePulse, token);
            // The skippable token lives only for this loop; the using disposes it when the method
            // returns or throws.
            using var skippableSlotToken = _skippableTokenProvider.GetSkippableToken();
            var skippableToken = skippableSlotToken.Token;
            while (_currentTaskIndex < iconIndexes.Count)
            {
                // index is kept because AddPrizeAsync may already have advanced _currentTaskIndex;
                // setting it to index + 1 below moves on exactly one icon either way.
                var index = _currentTaskIndex;
                HighlightIcon(iconIndexes[_currentTaskIndex], reSpinMode, token);
                if (reSpinMode is Slot367RespinMode.LeftLion or Slot367RespinMode.BothLions)
                {
                    // In BothLions mode the left call does not advance the index, so the right
                    // call below reads the same icon.
                    await AddPrizeAsync(iconIndexes[_currentTaskIndex], Slot367ScatPrizeSide.LeftPrize, reSpinMode, skippableToken).WithCancellation(skippableToken);
                }

                if (reSpinMode is Slot367RespinMode.RightLion or Slot367RespinMode.BothLions)
                {
                    await AddPrizeAsync(iconIndexes[_currentTaskIndex], Slot367ScatPrizeSide.RightPrize, reSpinMode, skippableToken).WithCancellation(skippableToken);
                }

                _currentTaskIndex = index + 1;
            }

            // Reached only after every icon was handled, so the next side or flow starts at the
            // first icon.
            _currentTaskIndex = 0;
        }

        /// <summary>
        /// Moves one side's chip prize into the win box: it computes the value, plays the trail,
        /// adds the amount to that side only and, for a jackpot chip, shows its popup unless
        /// forced.
        /// </summary>
        private async Task AddPrizeAsync(IconIndex icon, Slot367ScatPrizeSide prizeSide, Slot367RespinMode reSpinMode, CancellationToken token, bool isForced = false)
        {
            var value = GetChipValueBySide(icon.AsPoint(), prizeSide, out var isJackpot);
            var leftPrize = 0L;
            var rightPrize = 0L;
            if (prizeSide == Slot367ScatPrizeSide.LeftPrize)
            {
                // For a jackpot chip, the value from GetChipValueBySide is used as a jackpot id
                // and replaced by that jackpot's amount.
                leftPrize = isJackpot ? _popupController.GetJackpotValue((int)value) : value;
            }
            else
            {
                rightPrize = isJackpot ? _popupController.GetJackpotValue((int)value) : value;
            }

            await _trailsWinBoxProcessors[_maasResponseProvider.Current.IsReSpinFromFreeSpin].PlayTrailAsync(icon, reSpinMode, token).WithCancellation(token);
            // Once the icon's last side goes into the box, the icon counts as done.
            if (!isForced && (prizeSide == Slot367ScatPrizeSide.RightPrize || reSpinMode == Slot367RespinMode.LeftLion))
            {
                _currentTaskIndex++;
            }

            // Only the chosen side's amount is non-zero; the other side gets 0.
            await _winBoxProcessor.AddAmountsAsync(token, leftPrize, rightPrize);

            // The forced path passes isForced true, so it neither advances _currentTaskIndex nor
            // shows jackpot popups.
            if (isJackpot && !isForced)
            {
                await AddJackpotPopupAsync((int)value, token);
            }
        }

        /// <summary>
        /// Reads the chip at the position, takes the prize for the side, and scales it to a coin
        /// value or a jackpot id.
        /// </summary>
        private long GetChipValueBySide(Point position, Slot367ScatPrizeSide prizeSide, out bool isJackpot)
        {
            var prize = 0L;
            // If the chip, its prize map or the side's entry is missing, prize stays 0;
            // TryGetValue also sets it to 0 on a miss.
            _chipsValueProvider.GetChipValue(position, false, false)?.PrizesByScatSide?.TryGetValue(prizeSide, out prize);

            var jackpotID = _typeToIdMappingConfig.TypeToIdMapping[NamedJackpot.Jackpot];
            // Prizes below the configured Jackpot id are treated as jackpot ids, all others as
            // coin values.
            isJackpot = prize < jackpotID;
            
            // The product is returned as long, so both multipliers are whole numbers and
            // FeatureValue / LinesCount truncates. Example: a prize of 5 with FeatureValue 1010
            // and LinesCount 50 gives a multiplier of 20 and returns 100.
            var multiplier = isJackpot ? _mainConfig.GeneralConfig.JackpotMultiplier : _betManagerProvider.BetManager.FeatureValue / _paramsConfig.LinesCount;
            return prize * multiplier;
        }

        /// <summary>
        /// Waits FooterAnimDelay, then animates the footer to the amount over
        /// WinFooterAnimationDuration.
        /// </summary>
        private async Task ShowFooterCoinsUpdateAsync(long amount, CancellationToken token)
        {
            await GameTimer.Wait(_mainConfig.GeneralConfig.FooterAnimDelay, _framePulse, token).WithCancellation(token);
            await _footerWinAmountController.SetAmountAsync(amount, _mainConfig.GeneralConfig.WinFooterAnimationDuration, token);
        }

        /// <summary>
        /// Reveals the side's prize on the sticky icon at the position; once the token is cancelled
        /// it returns at once and leaves the icon unchanged.
        /// </summary>
        private void HighlightIcon(IconIndex icon, Slot367RespinMode reSpinMode, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            var iconControl = _stickyIconController.GetIcon<Slot367StickyIconUiControl>(icon.AsPoint());
            if (reSpinMode is Slot367RespinMode.LeftLion or Slot367RespinMode.BothLions)
            {
                iconControl.ShowLeftPrizeAfterRight(token);
            }

            if (reSpinMode is Slot367RespinMode.RightLion or Slot367RespinMode.BothLions)
            {
                iconControl.ShowRightPrizeAfterLeft(token);
            }
        }

        private async Task AddJackpotPopupAsync(int jackpotId, CancellationToken token)
        {
            await GameTimer.Wait(_mainConfig.GeneralConfig.PopupDelay, _framePulse, token);
            await _popupController.AddJackpotPopupAsync(jackpotId, token);
        }

        /// <summary>
        /// The caller has already created t, so the delay only postpones awaiting it.
        /// </summary>
        private async Task AddTaskWithDelay(Task t, CancellationToken token)
        {
            await GameTimer.Wait(_mainConfig.GeneralConfig.StepFlowDelay, _framePulse, token);
            await t;
        }

        /// <summary>
        /// Positions on the view reels of the first configured cash icon id, copied into a list so
        /// the indexes stay fixed across the normal and forced passes; returns null when Find
        /// returns null.
        /// </summary>
        private List<IconIndex> GetIcons()
        {
            var icons = _maasResponseProvider.Current.ViewReels.Find(_iconsConfig.CashIconIds[0]);
            if (icons == null)
            {
                return null;
            }

            return icons.ToList();
        }

        /// <summary>
        /// Finishes, for the mode, whatever PlayFlowAsync did not mark done: missing win boxes and
        /// remaining trails. Every call is made while the two lists are being built.
        /// </summary>
        private async Task EndFlowForcedAsync(List<IconIndex> icons, Slot367RespinMode reSpinMode, CancellationToken token)
        {
            var tasksWithTimeout = new List<Task>();
            var tasksWithoutTimeout = new List<Task>();

            switch (reSpinMode)
            {
                // AddTrailsForcedAsync runs its loop synchronously and then resets
                // _currentTaskIndex to 0. So an unfinished left side takes the remaining icons,
                // and the right call then covers every icon. Example: with 4 icons cancelled
                // during the left trail of icon 2, the left side replays icons 2 and 3 and the
                // right side plays icons 0 to 3.
                case Slot367RespinMode.BothLions:
                    if (!_leftWinBoxPlayed)
                    {
                        tasksWithTimeout.Add(_winBoxProcessor.ShowWinBoxAsync(false, Slot367RespinMode.LeftLion, token).WithCancellation(token));
                    }

                    if (!_leftTasksCompleted)
                    {
                        tasksWithTimeout.Add(AddTrailsForcedAsync(icons, Slot367RespinMode.LeftLion, token).WithCancellation(token));
                    }

                    if (!_rightWinBoxPlayed)
                    {
                        tasksWithoutTimeout.Add(_winBoxProcessor.ShowWinBoxAsync(false, Slot367RespinMode.RightLion, token).WithCancellation(token));
                    }

                    if (!_rightTasksCompleted)
                    {
                        tasksWithoutTimeout.Add(AddTrailsForcedAsync(icons, Slot367RespinMode.RightLion, token).WithCancellation(token));
                    }

                    break;
                // A one-lion mode keeps no completed flag, so its trails are replayed from
                // _currentTaskIndex every time.
                case Slot367RespinMode.LeftLion:
                    if (!_leftWinBoxPlayed)
                    {
                        tasksWithTimeout.Add(_winBoxProcessor.ShowWinBoxAsync(false, Slot367RespinMode.LeftLion, token).WithCancellation(token));
                    }

                    tasksWithTimeout.Add(AddTrailsForcedAsync(icons, Slot367RespinMode.LeftLion, token).WithCancellation(token));
                    break;
                case Slot367RespinMode.RightLion:
                    if (!_rightWinBoxPlayed)
                    {
                        tasksWithoutTimeout.Add(_winBoxProcessor.ShowWinBoxAsync(false, Slot367RespinMode.RightLion, token).WithCancellation(token));
                    }

                    tasksWithoutTimeout.Add(AddTrailsForcedAsync(icons, Slot367RespinMode.RightLion, token).WithCancellation(token));
                    break;
                default:
                    // Any other mode throws here, inside the catch, so the exception leaves
                    // PlayFlowAsync after its finally block runs.
                    throw new ArgumentOutOfRangeException(nameof(reSpinMode), reSpinMode, null);
            }

            // Cleared before the awaits; PlayFlowAsync's finally clears all four flags again.
            _leftWinBoxPlayed = false;
            _rightWinBoxPlayed = false;

            // Every task in both lists was started as it was created, so these awaits only wait
            // for the left group and then the right group; they do not delay the start of the
            // right side.
            await Task.WhenAll(tasksWithTimeout);
            await Task.WhenAll(tasksWithoutTimeout);
        }

        /// <summary>
        /// Starts one AddPrizeAsync per remaining icon and side all at once, not one after another,
        /// and returns a single task for all of them. isForced keeps AddPrizeAsync from touching
        /// _currentTaskIndex, so only this loop advances it.
        /// </summary>
        private Task AddTrailsForcedAsync(List<IconIndex> icons, Slot367RespinMode reSpinMode, CancellationToken token)
        {
            var tasks = new List<Task>();

            while (_currentTaskIndex < icons.Count)
            {
                HighlightIcon(icons[_currentTaskIndex], reSpinMode, token);
                if (reSpinMode is Slot367RespinMode.LeftLion or Slot367RespinMode.BothLions)
                {
                    tasks.Add(AddPrizeAsync(icons[_currentTaskIndex], Slot367ScatPrizeSide.LeftPrize, reSpinMode, token, true).WithCancellation(token));
                }

                if (reSpinMode is Slot367RespinMode.RightLion or Slot367RespinMode.BothLions)
                {
                    tasks.Add(AddPrizeAsync(icons[_currentTaskIndex], Slot367ScatPrizeSide.RightPrize, reSpinMode, token, true).WithCancellation(token));
                }

                _currentTaskIndex++;
            }

            // Reset before the tasks finish, since the loop has already read every icon it needs.
            _currentTaskIndex = 0;
            return Task.WhenAll(tasks);
        }
    }
}
