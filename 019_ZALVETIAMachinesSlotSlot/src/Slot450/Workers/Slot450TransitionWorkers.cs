/*
 * Workers that each run one step of a Slot450 spin transition through DoWorkAsync. The steps are
 * locking and unlocking the fast spin button, landing animations and the slot action when the
 * reels stop, the scatter animation, the footer win and coin update, and the regular win lines.
 * Spin data is read from response providers each time a worker runs. The scatter and win line
 * workers do nothing when the current spin response has a played wheel, and the footer worker then
 * shows the wheel prize collector's amount instead.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using Evtero;
using Evtero.Ext;
using ReelsEngine;
using Slots.Common.Helpers;
using ZALVETIA.Machines.Core.ReelNetAPI;
using System.Linq;
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Workers
{
    /// <summary>
    /// Counterpart of Slot450EnableFastSpinButtonWorker. It acts only when IsFastSpinEnabled is not
    /// satisfied, the same case in which the enable worker acts.
    /// </summary>
    public class Slot450DisableFastSpinButtonWorker : IWorker
    {
        private readonly FastSpinButtonController _fastSpinButtonController;
        
        private readonly ICondition _isFastSpinCondition;
        private readonly ICondition _isFrameUpdateCondition;
        private readonly ICondition _isCoinAwardCondition;
        
        public Slot450DisableFastSpinButtonWorker(
            FastSpinButtonController fastSpinButtonController,
            IConditionProvider conditionProvider)
        {
            _fastSpinButtonController = fastSpinButtonController;
            
            // Each condition is fetched once here by name, and IsSatisfied is asked again on every
            // run, so the answer can change between runs.
            _isFastSpinCondition = conditionProvider.GetCondition<ICondition>("IsFastSpinEnabled");
            _isFrameUpdateCondition = conditionProvider.GetCondition<ICondition>("FrameUpdate");
            _isCoinAwardCondition = conditionProvider.GetCondition<ICondition>("CoinAward");
        }
        
        public Task DoWorkAsync(CancellationToken token)
        {
            // The button is left untouched if fast spin is enabled, if it was never made (the
            // player's fast spin feature off), or if neither a coin award nor a frame update
            // applies. It is locked only when at least one of those two is satisfied.
            if (_isFastSpinCondition.IsSatisfied() || !_fastSpinButtonController.ResourcesInitialized
                || (!_isCoinAwardCondition.IsSatisfied() && !_isFrameUpdateCondition.IsSatisfied()))
            {
                return Task.CompletedTask;
            }
            
            _fastSpinButtonController.ButtonScene.SpinButtonDisabled = true;
            _fastSpinButtonController.DisabledButton();
            return Task.CompletedTask;
        }
    }
    
    /// <summary>
    /// Unlocks the fast spin button and returns it to idle whenever IsFastSpinEnabled is not
    /// satisfied. Unlike the disable worker, it checks neither ResourcesInitialized nor the coin
    /// award and frame update conditions.
    /// </summary>
    public class Slot450EnableFastSpinButtonWorker : IWorker
    {
        private readonly FastSpinButtonController _fastSpinButtonController;
        
        private readonly ICondition _isFastSpinCondition;
        
        public Slot450EnableFastSpinButtonWorker(
            FastSpinButtonController fastSpinButtonController,
            IConditionProvider conditionProvider)
        {
            _fastSpinButtonController = fastSpinButtonController;
            
            _isFastSpinCondition = conditionProvider.GetCondition<ICondition>("IsFastSpinEnabled");
        }
        
        public Task DoWorkAsync(CancellationToken token)
        {
            if (!_isFastSpinCondition.IsSatisfied())
            {
                _fastSpinButtonController.EnabledButton();
                _fastSpinButtonController.IdleSpinButton();
            }
            
            return Task.CompletedTask;
        }
    }
    
    /// <summary>
    /// Ends a regular spin. Landing animators compare the current and previous responses only when
    /// fast spin is off, and the slot action runs through the frame pulse in every case.
    /// </summary>
    public class Slot450RegularSpinStopWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        
        public Slot450RegularSpinStopWorker(
            IResponseProvider<SpinResponse> responseProvider,
            IList<ILandingAnimator> landingAnimators,
            IFramePulse framePulse,
            ISlotActionProvider slotActionProvider,
            ZALVETIA.Machines.Shared.Slot.FastSpin.ISlotFastSpinConditionProvider fastSpinConditionProvider)
        {
            _responseProvider = responseProvider;
            _framePulse = framePulse;
            _slotActionProvider = slotActionProvider;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            _landingAnimators = landingAnimators;
        }

        private readonly ISlotActionProvider _slotActionProvider;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        private readonly IList<ILandingAnimator> _landingAnimators;
        
        public Task DoWorkAsync(CancellationToken token)
        {
            if (!_fastSpinConditionProvider.IsFastSpinEnabled())
            {
                // Nothing is awaited here, so the returned task covers only the slot action, which
                // is fetched from the provider anew on each run.
                BaseLandingAnimator.ProcessResponse(_responseProvider.Current, _responseProvider.Previous, _landingAnimators);
            }

            return _framePulse.StartActionSafeAsync(_slotActionProvider.GetAction(), token)
                .WithCancellation(token);
        }
    }

    /// <summary>
    /// Plays the scatter animation on the first reel engine and the first line renderer. It uses
    /// the current spin's view reels and win lines and the configured scatter icon indexes.
    /// </summary>
    public class Slot450ScatterAnimationWorker : IWorker
    {
        private readonly IMultiReelEngine _reelEngines;
        private readonly ISlotStateProvider _slotState;
        private readonly IMultiEngineReelsLinesObject _reelsLinesObject;
        private readonly ILineModelProvider _lineModelProvider;
        private readonly IGraphicsSlotParams _slotParams;
        private readonly IReelSoundModel _soundModel;
        private readonly IGameConfig _gameConfig;
        private readonly IResponseProvider<Model.Slot450MaasSpinModel> _spinResponseProvider;
        private readonly IFramePulse _framePulse;

        public Slot450ScatterAnimationWorker(
            IMultiReelEngine reelEngines,
            ISlotStateProvider slotState,
            IMultiEngineReelsLinesObject reelsLinesObject,
            ILineModelProvider lineModelProvider,
            IGraphicsSlotParams slotParams,
            IReelSoundModel soundModel,
            IGameConfig gameConfig,
            IResponseProvider<Model.Slot450MaasSpinModel> spinResponseProvider,
            IFramePulse framePulse)
        {
            _reelEngines = reelEngines;
            _slotState = slotState;
            _reelsLinesObject = reelsLinesObject;
            _lineModelProvider = lineModelProvider;
            _slotParams = slotParams;
            _soundModel = soundModel;
            _gameConfig = gameConfig;
            _spinResponseProvider = spinResponseProvider;
            _framePulse = framePulse;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            if (_spinResponseProvider.Current.PlayedWheel != null)
            {
                return Task.CompletedTask;
            }
            
            var scatterAction = new Slot377ScatterNoWinLineAction(_reelEngines.ReelEngines[0],
                    _spinResponseProvider.Current.ViewReels,
                    _spinResponseProvider.Current.WinLines,
                    _lineModelProvider.LineModel,
                    _reelsLinesObject.MultiLinesRenderObjects[0],
                    GetRegularSpinConfig(),
                    "repeated",
                    _soundModel.GetWinSound(),
                    _soundModel.GetStartSpinSound(),
                    _slotParams.ScatterIcons
                        .Select(icon => icon.IconIndex)
                        .ToList());
            
            // The token is not passed to the action; cancellation reaches the returned task only
            // through WithCancellation.
            return _framePulse.StartActionSafeAsync(scatterAction)
                .WithCancellation(token);
        }

        /// <summary>
        /// Autospins use the free spin config, and all other spins use the regular one.
        /// </summary>
        private ISpinConfig GetRegularSpinConfig()
        {
            return _slotState.IsAutospins
                ? _gameConfig.FreeSpinConfig
                : _gameConfig.RegularSpinConfig;
        }
    }

    /// <summary>
    /// Works out the footer win amount from the spin and start-game responses. It shows the amount
    /// either as a free spins total animation or through a win event, and may add it to the session
    /// coins.
    /// </summary>
    public class Slot450UpdateFooterWorker : IWorker
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IResponseProvider<Model.Slot450MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Model.Slot450MaasStartGameModel> _startGameResponseProvider;
        private readonly ICondition _isFreeSpinStart;
        private readonly IFooterFreeSpinsTotalWinController _totalWinController;
        private readonly IFooterWinAmountController _footerWinAmountController;
        private readonly IGameSession _gameSession;
        private readonly Slot450WheelPrizeCollector _wheelPrizeCollector;
        private readonly ICondition _isWheelRecovery;
        
        public Slot450UpdateFooterWorker(
            IEventAggregator eventAggregator,
            IResponseProvider<Model.Slot450MaasSpinModel> responseProvider,
            IResponseProvider<Model.Slot450MaasStartGameModel> startGameResponseProvider,
            IFooterFreeSpinsTotalWinController totalWinController,
            IFooterWinAmountController footerWinAmountController,
            IGameSession gameSession,
            IConditionProvider conditionProvider,
            Slot450WheelPrizeCollector wheelPrizeCollector)
        {
            _eventAggregator = eventAggregator;
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _totalWinController = totalWinController;
            _footerWinAmountController = footerWinAmountController;
            _gameSession = gameSession;
            _wheelPrizeCollector = wheelPrizeCollector;
            _isFreeSpinStart = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
            _isWheelRecovery = conditionProvider.GetCondition<ICondition>("IsBonusGameRecovery");
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            // With no current spin response, the count falls back to the start-game
            // TotalFreeSpinAmount. For example, with no spin yet and an amount of 3, the count is
            // 3. Outside a free spins start, the win shown is then the start-game AccumulatedWin.
            var freeSpinCountAmount = _responseProvider.Current?.TotalFreeSpinCount ?? _startGameResponseProvider.Current.TotalFreeSpinAmount;
            // Inside free spins, but not on the spin that starts them, the accumulated free spin
            // win is used. Otherwise the spin's own WinAmount is used, or 0 without a current
            // response.
            var winAmount = freeSpinCountAmount > 0 && !_isFreeSpinStart.IsSatisfied()
                ? _responseProvider.Current?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current.AccumulatedWin
                : _responseProvider.Current?.WinAmount ?? 0;

            // Bonus recovery overrides the amount with the larger of the start-game AccumulatedWin
            // and WheelAccumulatedWin; for example, 200 and 500 give 500.
            if (_isWheelRecovery.IsSatisfied())
            {
                var bonusRecoveryWinAmount = _startGameResponseProvider.Current.AccumulatedWin > _startGameResponseProvider.Current.WheelAccumulatedWin
                    ? _startGameResponseProvider.Current.AccumulatedWin
                    : _startGameResponseProvider.Current.WheelAccumulatedWin;

                winAmount = bonusRecoveryWinAmount;
            }

            var isWheelPlayed = _responseProvider.Current?.PlayedWheel != null;

            // A played wheel overrides both earlier results, recovery included, with the prize
            // collector's WinAmount cast to long.
            if (isWheelPlayed)
            {
                winAmount = (long)_wheelPrizeCollector.WinAmount;
            }

            // Checked again after the amount is worked out, so a cancelled run leaves the footer,
            // events and coins untouched.
            if (token.IsCancellationRequested)
            {
                return;
            }

            // The digit animation is awaited with 400 as its last argument. A free spins win of 0,
            // and every case outside free spins, goes to the win event instead, whose send is not
            // awaited.
            if (freeSpinCountAmount > 0 && !_isFreeSpinStart.IsSatisfied() && winAmount > 0)
            {
                await _totalWinController.StartDigitAnimationAsync(winAmount, token, 400);
            }
            else
            {
                _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(winAmount));
            }

            // Coins are added only when the response balance exceeds the session's current coins.
            // With no current response, the lifted comparison against null is false, so nothing is
            // added.
            if (freeSpinCountAmount != 0 && !_isFreeSpinStart.IsSatisfied())
            {
                _footerWinAmountController.SetAmount(winAmount);

                var currentBuffer = _responseProvider.Current?.BalanceInCoins;
                var totalWin = _gameSession.CurrentCoins;

                if (currentBuffer > totalWin)
                {
                    _gameSession.AddToCoinsFromSlot(winAmount);
                }
            }

            // Runs only at a free spins start, so it never runs together with the block above
            // while the condition gives the same answer both times. It applies the same footer and
            // balance update when a wheel was played.
            if (_isFreeSpinStart.IsSatisfied() && isWheelPlayed)
            {
                _footerWinAmountController.SetAmount(winAmount);

                var currentBuffer = _responseProvider.Current?.BalanceInCoins;
                var totalWin = _gameSession.CurrentCoins;

                if (currentBuffer > totalWin)
                {
                    _gameSession.AddToCoinsFromSlot(winAmount);
                }
            }
        }
    }
    
    /// <summary>
    /// Shows the regular win lines from the factory unless the current spin played the wheel, in
    /// which case the run completes at once. The token goes straight to StartActionAsync.
    /// </summary>
    public class Slot450WinLinesWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly WinLineActionFactory _winLineFactory;
        private readonly IResponseProvider<Model.Slot450MaasSpinModel> _responseProvider;

        public Slot450WinLinesWorker(
            IFramePulse framePulse,
            WinLineActionFactory winLineFactory,
            IResponseProvider<Model.Slot450MaasSpinModel> responseProvider)
        {
            _framePulse = framePulse;
            _winLineFactory = winLineFactory;
            _responseProvider = responseProvider;
        }
        
        public Task DoWorkAsync(CancellationToken token)
        {
            if (_responseProvider.Current.PlayedWheel == null)
            {
                return _framePulse.StartActionAsync(_winLineFactory.Create(WinLineActionType.Regular), token);
            }
            
            return Task.CompletedTask;
        }
    }
}
