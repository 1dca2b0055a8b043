/*
 * Plays scatter icon animations with their fire balls and sound, and pays scatter coin prizes into
 * the free-spins footer total. PlayScatterCoinsIconsAnimationAsync walks the current spin's
 * scatters one at a time: it adds each coin award to a running total and then animates the footer
 * digits to it. PlayFeatureTriggerAnimationAsync animates only scatters whose reel maps to a
 * feature-trigger slot on the prize belt, all at once. Every scatter animation ends in a finally
 * block that stops the icon and resets the fire ball, using the current stage's token.
 * Slot421ScatterIconAnimationTokenProvider hands out a cancellable token linked to the stage
 * token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Actions.Icons;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Core.Sounds;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Icons
{
    public class Slot421ScatterIconAnimationController
    {
        private const string ScatterAward = "award";
        private const string ScatterSoundAwardId = "icon_13_sound";
        /// <summary>
        /// Used as the DelayAction length that holds the award animation before it is stopped.
        /// </summary>
        private const int ScatterAnimationDuration = 2000;
        /// <summary>
        /// Used as the delay before the fire ball starts, so the ball starts partway through the
        /// award animation.
        /// </summary>
        private const int FireBallDelay = 1200;
        private readonly IReelEngine _reelEngine;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameResponseProvider;
        private readonly Slot421IconsConfig _iconsConfig;
        private readonly IFramePulse _framePulse;
        private readonly Slot421PrizeBarBeltConfigProvider _prizeBarBeltConfigProvider;
        private readonly IFooterFreeSpinsTotalWinController _totalWinController;
        private readonly IGameSession _gameSession;
        private readonly IIconAnimationProvider _iconAnimationProvider;
        private readonly ICondition _isFreeSpinsMode;
        private readonly Slot421FireBallController _fireBallController;
        private readonly ISlot421BetProvider _betProvider;
        private readonly Lazy<ControlNode> _scatterSound;
        private readonly IStageHolder _stageHolder;
        /// <summary>
        /// Running footer total for the current coin sequence; it is reset at the start of each
        /// PlayScatterCoinsIconsAnimationAsync call.
        /// </summary>
        private long _scattersWin;

        public Slot421ScatterIconAnimationController(IReelEngine reelEngine,
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            Slot421IconsConfig iconsConfig,
            IFramePulse framePulse,
            Slot421PrizeBarBeltConfigProvider prizeBarBeltConfigProvider,
            IGameSession gameSession,
            IIconAnimationProvider iconAnimationProvider,
            IConditionProvider conditionProvider,
            IFooterFreeSpinsTotalWinController totalWinController,
            Slot421FireBallController fireBallController,
            ISlot421BetProvider betProvider,
            IResponseProvider<Slot421MaasStartGameModel> startGameResponseProvider,
            ISlotSceneProvider sceneProvider,
            IStageHolder stageHolder)
            
        {
            _reelEngine = reelEngine;
            _responseProvider = responseProvider;
            _iconsConfig = iconsConfig;
            _framePulse = framePulse;
            _prizeBarBeltConfigProvider = prizeBarBeltConfigProvider;
            _gameSession = gameSession;
            _iconAnimationProvider = iconAnimationProvider;
            _totalWinController = totalWinController;
            _fireBallController = fireBallController;
            _betProvider = betProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _stageHolder = stageHolder;
            // The sound node is found on first use; if it is null, the ?. chain gives the sound
            // actions a null wrapper.
            _scatterSound = new Lazy<ControlNode>(() => sceneProvider.SoundScene.FindById<ControlNode>(ScatterSoundAwardId));
            _isFreeSpinsMode = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
        }
        
            
        public async Task PlayScatterCoinsIconsAnimationAsync(CancellationToken token)
        {
            var isFs = _isFreeSpinsMode.IsSatisfied();
            // In free spins the total starts from the win already accumulated, so with 5000
            // accumulated and a 200 award the footer counts up to 5200; in the base game it starts
            // at 0.
            _scattersWin = isFs ? GetFreeSpinPreviousWin()
                : 0;
            var scatterIcons = _responseProvider.Current.ViewReels.Find(_iconsConfig.ScatterIconId);
            // With no scatters, nothing animates, but _scattersWin has already been reset for this
            // spin.
            if (scatterIcons.IsNullOrEmpty())
            {
                return;
            }
            // Prizes are played one by one, so the running total in the footer grows per
            // scatter. The coins are the spin's win, which the slot pays as its reels stop.
            foreach (var scatterIcon in scatterIcons)
            {
                await AnimateScatterCoinPrizeAsync(scatterIcon, token);
            }
        }
        
        public Task PlayFeatureTriggerAnimationAsync(CancellationToken token)
        {
            // Unlike the coin method, this guards against a missing response or empty reels before
            // searching.
            if (_responseProvider.Current == null || _responseProvider.Current.ViewReels.IsNullOrEmpty())
            {
                return Task.CompletedTask;
            }
       
            var scatterIcons = _responseProvider.Current.ViewReels.Find(_iconsConfig.ScatterIconId);
            if (scatterIcons.IsNullOrEmpty())
            {
                return Task.CompletedTask;
            }

            var tasks = new List<Task>();
            foreach (var scatterIcon in scatterIcons)
            {
                // A scatter is included only when its reel maps to a feature-trigger slot on the
                // belt, given the reel count.
                if (_prizeBarBeltConfigProvider.IsFeatureTriggerType(scatterIcon.Reel, _reelEngine.ReelConfig.ReelCount))
                {
                    tasks.Add(AnimateScatterAsync(scatterIcon, token));
                }
            }
            if (!tasks.IsNullOrEmpty())
            {
                // The chosen scatters animate concurrently, and the returned task finishes when
                // the last one does.
                return Task.WhenAll(tasks);

            }
            return Task.CompletedTask;
        }

        private async Task AnimateScatterCoinPrizeAsync(IconIndex scatterIcon, CancellationToken token)
        {
            // Looks up the coin award for the scatter's reel; a null result means the reel pays no
            // coins, and the scatter is skipped without animating.
            var prizeBarAward = _prizeBarBeltConfigProvider.GetCoinAwards(scatterIcon.Reel, _reelEngine.ReelConfig.ReelCount);
            if (prizeBarAward == null)
            {
                return;
            }
            // The double multiplier is cast to long before it is multiplied, so a multiplier of
            // 2.5 with a bet of 100 adds 200, not 250.
            var prizeAward = (long)prizeBarAward.Multiplier  * _betProvider.GetBetValue();
            // The award joins the total before the animation, so a later cancellation still leaves
            // it counted in _scattersWin.
            _scattersWin += prizeAward;
            token.ThrowIfCancellationRequested();
            
            await AnimateScatterAsync(scatterIcon, token);
            
            token.ThrowIfCancellationRequested();
            // The footer animates to the cumulative total, not to this one award, so each scatter
            // continues counting from where the last one stopped.
            await _totalWinController.StartDigitAnimationAsync(_scattersWin, token,400);
     
        }
        
        /// <summary>
        /// Runs three branches in parallel: the icon award sequence (stop any playing scatter
        /// sound, play award, hold, stop), the fire ball after FireBallDelay, and the scatter
        /// sound.
        /// </summary>
        private async Task AnimateScatterAsync( IconIndex scatterIcon, CancellationToken token)
        {
            try
            {
                var scatterSound = _scatterSound.Value?.ExtractSound()?.ToSoundWrapper();
                var scatterAnimation = new SeriesAction(
                    new StopSoundAction(scatterSound),
                    _iconAnimationProvider.GetAnimationOnIcon(scatterIcon.Reel,scatterIcon.Line,ScatterAward),
                    new DelayAction(ScatterAnimationDuration),
                    _iconAnimationProvider.StopAnimationOnIcon(scatterIcon.Reel, scatterIcon.Line,ScatterAward)
                );
                var fireBallAnimation = new SeriesAction(
                    new DelayAction(FireBallDelay),
                    _fireBallController.GetFireBallAnimation(scatterIcon.Reel,scatterIcon.Line)
                );
            
                await _framePulse.StartActionSafeAsync(new ParallelInterval(
                    scatterAnimation,
                    fireBallAnimation,
                    new PlaySoundAction(scatterSound)), token).WithCancellation(token);
            }
            finally
            {
                // The cleanup uses the current stage's token instead of the caller's, so a
                // cancelled caller token still lets the icon and fire ball reset unless the stage
                // itself is cancelled.
                token = _stageHolder.CurrentStage.StageCancellationToken;
                if (!token.IsCancellationRequested)
                {
                    await _framePulse.StartActionSafeAsync(
                            new ParallelInterval(
                                _iconAnimationProvider.StopAnimationOnIcon(scatterIcon.Reel,
                                    scatterIcon.Line, ScatterAward),
                                new FuncIntervalAction(()=>_fireBallController.StopFireBallAnimation(scatterIcon.Reel,
                                    scatterIcon.Line), true))
                        , token).WithCancellation(token);
                }
            }
        }

        private long GetFreeSpinPreviousWin()
        {
           // Previous is null on the first free spin after a game start, and then the start-game
           // AccumulatedWin is used; any previous response, even one with 0, takes priority.
           var previousWin = _responseProvider.Previous?.FreeSpinAccumulatedWin;
           return previousWin ?? _startGameResponseProvider.Current.AccumulatedWin;
        }
    }
    
    /// <summary>
    /// Keeps a CancellationTokenSource linked to the stage token, so tokens it hands out cancel
    /// when either Cancel is called or the stage ends.
    /// </summary>
    public class Slot421ScatterIconAnimationTokenProvider : IDisposable
    {
        private CancellationTokenSource _linkedSource;
        private readonly IStageHolder _stageHolder;

        public Slot421ScatterIconAnimationTokenProvider(IStageHolder stageHolder)
        {
            _stageHolder = stageHolder;
            var source = new CancellationTokenSource();
            // Links to the stage that is current at construction; a later stage is picked up only
            // after UpdateToken.
            _linkedSource = CancellationTokenSource.CreateLinkedTokenSource(source.Token, _stageHolder.CurrentStage.StageCancellationToken);
        }
        
        public CancellationToken GetToken()
        {
            return _linkedSource.Token;
        }

        public void UpdateToken()
        {
            // Drops the old source and links a new one to the stage that is current now, so tokens
            // taken earlier stay cancelled and callers must call GetToken again.
            _linkedSource?.CancelAndDisposeSafe();
            var source = new CancellationTokenSource();
            _linkedSource = CancellationTokenSource.CreateLinkedTokenSource(source.Token, _stageHolder.CurrentStage.StageCancellationToken);
        }
        
        public void Cancel()
        {
            // Cancel does not replace the source, so GetToken keeps returning the cancelled token
            // until UpdateToken is called.
            _linkedSource?.CancelSafe();
        }
        
        public void Dispose()
        {
            _linkedSource?.CancelAndDisposeSafe();
        }
    }
}
