/*
 * Drives a progress bar that is fed by special icons landing on the reels, and hands off to a
 * bonus game when the bar fills. Load caches the context and registers for Start and End messages;
 * Initialize then finds the scene items by the name convention and hooks the spin request and
 * stopping states; OnSlotStarted reads the initial state from the start response. Each Run parses
 * the spin's progressive state and spawns one flying object per special-icon cell. The objects fly
 * to the target in parallel, and the bar then steps once per delivered icon. Reaching full size
 * pauses the steps and starts _progressiveGameComponent; OnGameEnded resets the bar, resumes the
 * steps and releases the autospins that StoppingSpin paused. _progressiveGameComponent is not
 * assigned in this class, so each use of it is null-guarded.
 */
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.ReelsGames;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Particles;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Utils;
using Evtero;
using Evtero.Components;
using MinigameEngine.Core.Messaging;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.Machines;
using System;
using System.Collections.Generic;
using ContentSystem.Scenes;
using Slots.Common.Utils;
using XLog;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    public abstract class ProgressiveComponent : EnvironmentComponent, IListener<Start>, IListener<End>, IRunnerComponent
    {
        /// <summary>
        /// Read in Initialize. It chooses between V2 handling, where flying icons are added
        /// directly to the game scene, and V3 handling through _gameSceneBridge.
        /// </summary>
        protected SceneVersion _sceneVersion;
        /// <summary>
        /// Created only for V3 scenes in Initialize, as a placeholder bridge over the game scene;
        /// it is disposed in Unload.
        /// </summary>
        protected ContainerNode _gameSceneBridge;

        #region Scene items

        /// <summary>
        /// Scene taken from the load context. Initialize looks up each item below in it by
        /// convention id; any lookup may return null, so most later uses check first.
        /// </summary>
        protected GameComponent _gameScene;
        protected GameComponent _iconRendererObject;
        protected GameComponent _progressHolder;
        protected GameComponent _progressSizeTxt;
        protected GameComponent _currentProgressTxt;
        protected GameComponent _prizeCoinsTxt;
        protected GameComponent _promotionObj;
        protected GameComponent _progressBar;
        protected GameComponent _targetPos;
        protected GameComponent _spinFeedback;

        #endregion

        #region Special data

        protected string _flyObjSceneName;
        protected Game _game;
        protected IReelsConfig _reelConfig;
        protected ProgressiveReelsGame _reelsGame;
        protected IProgressiveNameConvention _nameConvention;
        /// <summary>
        /// Icons waiting to fly. FindSpecialIcons refills the list for each Run, each finished
        /// flight removes and disposes its own entry, and Unload disposes whatever is left.
        /// </summary>
        protected List<GameComponent> _flyingObjects = new List<GameComponent>();

        /// <summary>
        ///     Current progressive state. Number of activated cells.
        /// </summary>
        protected int _currentProgress = -1;

        /// <summary>
        /// Progress before the latest ParseProgressState; CreateProgressMovementAction starts its
        /// steps from here. It stays -1 until the second parse.
        /// </summary>
        protected int _prevProgress = -1;

        /// <summary>
        ///     Max available progress.
        /// </summary>
        protected int _progressSize = -1;

        /// <summary>
        /// Mini-game pool size from the latest parsed response, passed to the progressive game when
        /// it starts.
        /// </summary>
        protected double _winCoins;
        /// <summary>
        /// Icon id searched for in the view reels; every match becomes one flying object and one
        /// bar step.
        /// </summary>
        protected readonly int _specialIconId;
        protected readonly int _prizesQuantity;

        /// <summary>
        /// Runs the parallel flights of one Run. It is set to null once they are delivered, so
        /// OnSpin and the next Run do not touch a finished action.
        /// </summary>
        protected ActionActivator _flyingObjActivator;
        /// <summary>
        /// Holds the bar steps for one Run. It is built in Run but only started after the flights
        /// land, and it is paused while the progressive game plays.
        /// </summary>
        protected ActionActivator _progressMovementActivator;
        protected ProgressiveGameComponent _progressiveGameComponent;

        protected ResponseWrapper _responseWrapper;
        protected IResourceFactory _resourceFactory;

        /// <summary>
        /// Last isActive flag from the server; it decides whether the holder is posted "on" or
        /// "off".
        /// </summary>
        protected bool _isEnabled = true;
        /// <summary>
        /// Set by Load, so Unload skips its cleanup if Load never ran.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Minigame id that, on a scatter at slot start, starts the progressive game at once.
        /// </summary>
        private readonly int _minigameId = 2;
        /// <summary>
        /// Milliseconds for each single-cell step of the bar.
        /// </summary>
        private readonly int _increaseProgressTime = 400;

        /// <summary>
        /// Milliseconds each icon takes to fly to the target position.
        /// </summary>
        protected virtual int FlyingTime => 1600;
        /// <summary>
        /// How many cells before the end the game component is prepared. With size 10 and delta 2,
        /// preparation begins at progress 8.
        /// </summary>
        protected virtual int DeltaForPrepareBonus => 2;

        /// <summary>
        /// True when this spin filled the bar (10 of 10) or the progress dropped (previously 10,
        /// now 0). These are the two cases StoppingSpin reacts to.
        /// </summary>
        protected bool IsProgressiveGameOnSpin => _currentProgress == _progressSize || _prevProgress > _currentProgress;
        #endregion

        /// <summary>
        /// Set once the start response is parsed. From then on, ParseProgressState leaves the bar
        /// and the current-progress text to the step animation.
        /// </summary>
        protected bool _isInitialized;

        protected ProgressiveComponent(IProgressiveNameConvention nameConvention, string flyingObjSceneName, int specialIconId, int prizesQuantity)
        {
            _prizesQuantity = prizesQuantity;
            _specialIconId = specialIconId;
            _nameConvention = nameConvention;
            _flyObjSceneName = flyingObjSceneName;
        }

        public override void ProcessEnvironment()
        {
            _reelConfig = MachineEnvironment.ReelEngine.ReelConfig;
            _iconRendererObject = MachineEnvironment.IconRenderObject.GameComponent;
        }

        /// <summary>
        /// Must run before Initialize, which relies on the scene and reels game cached here. The
        /// cast leaves _reelsGame null when the context game is not a ProgressiveReelsGame, and
        /// Initialize needs it set.
        /// </summary>
        public override void Load(LoadContext context)
        {
            base.Load(context);

            _reelsGame = context.ReelsGame as ProgressiveReelsGame;

            _responseWrapper = context.ResponseWrapper;
            _game = context.Game;
            _gameScene = context.GameScene;
            _resourceFactory = context.ResourceFactory;

            // Registers for the Start and End messages handled below; Unload removes the listener.
            MachineEnvironment.EventAggregator.AddListener(this);
            _isLoaded = true;
        }

        public override void Initialize()
        {
            base.Initialize();

            _sceneVersion = MachineEnvironment.SlotParams.SceneVersion;

            _progressHolder = _gameScene.FindById<GameComponent>(_nameConvention.ProgressHolder);
            _targetPos = _gameScene.FindById<GameComponent>(_nameConvention.EndProgress);
            _progressSizeTxt = _gameScene.FindById<GameComponent>(_nameConvention.ProgressSize);
            _currentProgressTxt = _gameScene.FindById<GameComponent>(_nameConvention.CurrentProgress);
            _prizeCoinsTxt = _gameScene.FindById<GameComponent>(_nameConvention.PrizeCoins);
            _promotionObj = _gameScene.FindById<GameComponent>(_nameConvention.PromotionObject);
            _spinFeedback = _gameScene.FindById<GameComponent>(_nameConvention.SpinFeedBack);

            _progressBar = _gameScene.FindById<GameComponent>(_nameConvention.ProgressBar);

            // Entering the spin request ends any running flight and plays feedback; leaving the
            // stopping state checks whether a progressive round is due. Both handlers are detached
            // in Unload.
            _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
            _reelsGame.GameLogic.Stopping.Exited += StoppingSpin;

            // Only V3 needs the bridge, since V3 flying icons are added to it rather than to the
            // scene.
            if (_sceneVersion.Equals(SceneVersion.V3))
            {
                _gameSceneBridge = V3MigrationUtils.CreatePlaceholderBridge(_gameScene as SceneObject);
            }
        }

        /// <summary>
        /// The initial state is read before _isInitialized is set, so this first parse is the one
        /// that draws the bar and the current-progress text directly.
        /// </summary>
        public override void OnSlotStarted()
        {
            ParseProgressState(MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse);
            _isInitialized = true;

            if (_progressiveGameComponent != null)
            {
                // A start response whose spin is a scatter for this component's minigame id opens
                // the progressive game straight away with the parsed pool.
                if (SpinResult.scatter == true && SpinResult.minigameId == _minigameId)
                {
                    _progressiveGameComponent.Start(_winCoins);
                }
            }
        }

        /// <summary>
        /// Runs as the reels leave the stopping state. When the bar is full or has dropped, it
        /// announces an internal animation and pauses autospins; OnGameEnded lifts the pause.
        /// </summary>
        protected void StoppingSpin()
        {
            if (IsProgressiveGameOnSpin)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new Events.SlotEvents.InternalAnimation { Started = true });
                _reelsGame.SetPauseAutospins(true);
            }
        }

        /// <summary>
        /// Undoes Load and Initialize: the listener, the game-end and spin handlers, the remaining
        /// flying icons, the V3 bridge and both activators.
        /// </summary>
        public override void Unload(LoadContext context)
        {
            if (!_isLoaded)
            {
                return;
            }

            MachineEnvironment.EventAggregator.RemoveListener(this);

            if (_progressiveGameComponent != null)
            {
                _progressiveGameComponent.OnGameEnded -= OnGameEnded;
            }

            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
                _reelsGame.GameLogic.Stopping.Exited -= StoppingSpin;
            }

            // Disposes icons whose flights never finished; finished ones have already removed
            // themselves.
            _flyingObjects.ForEach(component => component.RemoveFromParentAndDispose());
            _flyingObjects.Clear();

            _gameSceneBridge?.Dispose();
            _flyingObjActivator?.Stop();
            _progressMovementActivator?.Stop();

            base.Unload(context);
        }

        /// <summary>
        /// Copies the server's progressive state into the fields and texts. It runs at slot start
        /// and at the top of every Run; a response without ProgressiveStates leaves everything as
        /// it was.
        /// </summary>
        protected virtual void ParseProgressState(SpinResponse spinResponse)
        {
            if (spinResponse?.ProgressiveStates == null)
            {
                return;
            }

            // Only the first progressive state is used.
            var progressInfo = SpinResponseExtensions.ProgressiveStates(spinResponse)[0];
            // Posts "on" or "off" only when the active flag changes, so repeated spins do not
            // retrigger the holder state.
            if (_isEnabled != progressInfo.isActive)
            {
                _isEnabled = progressInfo.isActive;
                _progressHolder?.PostStateMachineEventAsync(_isEnabled ? "on" : "off");
            }

            // Store the previous progress.
            _prevProgress = _currentProgress;
            _currentProgress = progressInfo.currentProgress;
            _progressSize = progressInfo.progressiveSize;
            // Stored for the moment the bar fills and the progressive game starts.
            _winCoins = spinResponse.MiniGamePoolSize;

            if (_progressSizeTxt != null)
            {
                _progressSizeTxt.GetFormattedTextLine().Text = progressInfo.progressiveSize.ToString();
            }

            if (_prizeCoinsTxt != null)
            {
                _prizeCoinsTxt.GetFormattedTextLine().Text = FormatNumberString(progressInfo.coinsPrizePool);
            }

            // Before initialization the bar jumps straight to the parsed value; for example, 3 of
            // 10 gives a scale of 0.3. Afterwards the Run animation moves it.
            if (!_isInitialized)
            {
                UpdateProgress(progressInfo.currentProgress / (float)progressInfo.progressiveSize);
                if (_currentProgressTxt != null)
                {
                    _currentProgressTxt.GetFormattedTextLine().Text = _currentProgress.ToString();
                }
            }

            // Prepares the game component once, when progress is within DeltaForPrepareBonus cells
            // of the end and the component is not yet prepared.
            if (_currentProgress + DeltaForPrepareBonus >= _progressSize
                && _progressiveGameComponent != null
                && !_progressiveGameComponent.IsPrepared)
            {
                _progressiveGameComponent.PrepareToShow();
            }
        }

        /// <summary>
        /// Shortens large numbers with a B, M or K suffix and two decimals. The thresholds are
        /// strict, so exactly 1000 prints as 1000, while 123456 gives 123.46K.
        /// </summary>
        protected string FormatNumberString(double number)
        {
            string formattedString;
            if (number > 1000000000)
            {
                formattedString = string.Format("{0}B", Math.Round(number / 1000000000, 2));
            }
            else if (number > 1000000)
            {
                formattedString = string.Format("{0}M", Math.Round(number / 1000000, 2));
            }
            else if (number > 1000)
            {
                formattedString = string.Format("{0}K", Math.Round(number / 1000, 2));
            }
            else
            {
                formattedString = number.ToString();
            }

            // Crutch for long total win string.
            if (formattedString.Length > 6)
            {
                // Strings over six characters lose their sixth character, so 123.46K becomes
                // 123.4K.
                formattedString = formattedString.Remove(5, 1);
            }

            return formattedString;
        }

        /// <summary>
        /// Called as a spin request starts: it plays the spin feedback state and ends any flight
        /// still running from the last Run.
        /// </summary>
        protected virtual void OnSpin()
        {
            _spinFeedback?.PostStateMachineEventAsync(_nameConvention.SpinFeedBackState);
            _flyingObjActivator?.Action.End();
        }

        /// <summary>
        /// Handles one spin result: it parses the progressive state, finds special icons in the
        /// view reels, flies one object per icon to the target, and builds one bar step per object.
        /// With no special icons it returns before creating any actions, so the bar does not move.
        /// </summary>
        public virtual void Run(Awaiter<bool> awaiter = null)
        {
            // A run while the last one's icons still fly (54's again after a big win) ends that flight first, as a spin does.
            _flyingObjActivator?.Action.End();
            ParseProgressState(SpinResult.ToSpinResponse());
            FindSpecialIcons(SpinResult.viewReels);

            if (_flyingObjects.Count == 0)
            {
                return;
            }

            var flyActions = new List<AbstractIntervalAction>();

            for (var i = 0; i < _flyingObjects.Count; i++)
            {
                var flyingObj = _flyingObjects[i];
                flyingObj.Visible = true;
                flyingObj.PostStateMachineEventAsync(_nameConvention.FlyingObjState);
                // A flight is built for each object here; all of them later run together in one
                // ParallelInterval.
                var moveToObjectAction = Shared.Utils.CreateMoveToObject(flyingObj, _targetPos, _sceneVersion);
                moveToObjectAction.DurationInMilliseconds = FlyingTime;

                var mainAction = moveToObjectAction.WithInterpolateFunction((a, b,c) => a + (b - a) * c);
                // When its flight ends, the object hides, leaves _flyingObjects and is disposed,
                // so the list shrinks as icons arrive.
                mainAction.Done += () =>
                {
                    flyingObj.Visible = false;
                    _flyingObjects.Remove(flyingObj);
                    flyingObj.RemoveFromParentAndDispose();
                };
                flyActions.Add(mainAction);
            }

            // Creates one bar step per flying object. The activator is created now but only
            // started in OnFlyingObjectsDelivered.
            _progressMovementActivator = new ActionActivator(_game.FramePulse, CreateProgressMovementAction(flyActions.Count));
            _flyingObjActivator = new ActionActivator(_game.FramePulse, new ParallelInterval(flyActions));
            _flyingObjActivator.Start();
            // Fires once every flight in the parallel group is done.
            _flyingObjActivator.Action.Done += OnFlyingObjectsDelivered;
        }

        /// <summary>
        /// Runs after the last flight: it detaches itself, drops the activator, shows the new
        /// current progress and starts the bar steps.
        /// </summary>
        protected virtual void OnFlyingObjectsDelivered()
        {
            _flyingObjActivator.Action.Done -= OnFlyingObjectsDelivered;
            _flyingObjActivator = null;

            if (_currentProgressTxt != null)
            {
                _currentProgressTxt.GetFormattedTextLine().Text = _currentProgress.ToString();
            }

            _progressMovementActivator.Start();
        }

        /// <summary>
        /// Builds count steps from _prevProgress, each one cell long and _increaseProgressTime ms,
        /// run in sequence; past full size the counter wraps to cell 1 with a zero-length step.
        /// Example with size 10, previous 9 and count 3: 0.9 to 1.0 (which hooks
        /// OnReachProgressEnd), then a jump from 1.0 to 0.1, then 0.1 to 0.2.
        /// </summary>
        protected AbstractIntervalAction CreateProgressMovementAction(int count)
        {
            var progressActions = new List<AbstractIntervalAction>();
            var counter = _prevProgress;

            for (var i = 0; i < count; i++)
            {
                var from = counter / (float)_progressSize;
                // Once the counter has reached the size, the next cell is 1, which starts a new
                // round of the bar.
                var to = counter + 1 > _progressSize ? 1 : counter + 1;
                var progressFloat = to / (float)_progressSize;

                var mainAction = new InterpolateIntervalAction<float>()
                    .WithParameters(to < counter ? 0 : _increaseProgressTime, from, progressFloat, MathHelper.LinearInterpolation)
                    .WithTimeFunction(t => Tweeners.Quad.EaseIn(1, 0, t));

                mainAction.ValueChange += UpdateProgress;

                if (_promotionObj != null)
                {
                    mainAction.Beginning += () =>
                    {
                        _promotionObj.PostStateMachineEventAsync(_nameConvention.PromotionStateReset);
                        _promotionObj.PostStateMachineEventAsync(_nameConvention.PromotionState);
                    };
                }

                // Only the step that lands exactly on full size triggers the progressive game.
                if (to == _progressSize)
                {
                    mainAction.Done += OnReachProgressEnd;
                }

                progressActions.Add(mainAction);
                counter = to;
            }

            return new SequenceInterval(progressActions);
        }

        /// <summary>
        /// Creates one hidden flying object centred over the cell at vertical index i and
        /// horizontal index j, in game-scene coordinates. Example with 100 by 80 symbols, i = 1 and
        /// j = 2: offset (200, 80) + (50, 40) = (250, 120). That offset is scaled by the slot
        /// scene, added to the icon renderer's world position, and converted to the game scene's
        /// local space. A failed load adds nothing.
        /// </summary>
        protected virtual void SpecialIconFound(int i, int j)
        {
            var specialIconSample = Shared.Utils.Load(_resourceFactory, _flyObjSceneName, _sceneVersion);
            if (specialIconSample != null)
            {
                if (_sceneVersion == SceneVersion.V2)
                {
                    _gameScene.AddChild(specialIconSample);
                }
                else
                {
                    _gameSceneBridge.AddChild(specialIconSample);
                }

                var offsetPosition = new Vector2D(_reelConfig.SymbolSize.X * j, _reelConfig.SymbolSize.Y * i) + _reelConfig.SymbolSize / 2;
                offsetPosition = offsetPosition * MachineEnvironment.SlotScene.GetTransformModel().Scale;
                specialIconSample.Visible = false;

                specialIconSample.GetTransformModel().Position =
                    _gameScene.GetTransformModel().InvertTransformVector(
                        _iconRendererObject.GetTransformModel().WorldTransform.Position + offsetPosition);

                _flyingObjects.Add(specialIconSample);
            }
        }

        /// <summary>
        /// Rebuilds _flyingObjects from a fresh grid; a null grid leaves the previous list
        /// untouched. The outer index feeds the vertical offset in SpecialIconFound and the inner
        /// index the horizontal one.
        /// </summary>
        protected virtual void FindSpecialIcons(List<List<int>> viewReels)
        {
            if (viewReels == null)
            {
                return;
            }

            _flyingObjects.Clear();

            for (var i = 0; i < viewReels.Count; i++)
            {
                for (var j = 0; j < viewReels[i].Count; j++)
                {
                    if (viewReels[i][j] == _specialIconId)
                    {
                        SpecialIconFound(i, j);
                    }
                }
            }
        }

        /// <summary>
        /// Scales the bar horizontally to the 0..1 progress while keeping its height. It then moves
        /// the promotion object to the target's world position, expressed in the parent's local
        /// space.
        /// </summary>
        protected virtual void UpdateProgress(float progress)
        {
            if (_progressBar != null)
            {
                _progressBar.GetTransformModel().Scale = new Vector2D(progress, _progressBar.GetTransformModel().Scale.Y);

                var parent = _promotionObj?.GetParent();
                if (parent != null && _targetPos != null)
                {
                    #region Update positions forcibly before calculate.

                    parent.Update(GameTime.Zero);
                    _targetPos.Update(GameTime.Zero);

                    #endregion
                    _promotionObj.GetTransformModel().Position = parent.CalculateWorldToLocal(_targetPos.GetTransformModel().WorldTransform.Position);
                }
            }
        }

        /// <summary>
        /// Called when a step reaches full size: it freezes the remaining steps until OnGameEnded
        /// and starts the progressive game with the parsed pool.
        /// </summary>
        protected virtual void OnReachProgressEnd()
        {
            if (_progressMovementActivator != null)
            {
                _progressMovementActivator.Pause = true;
            }

            _progressiveGameComponent?.Start(_winCoins);
        }

        /// <summary>
        /// Zeroes progress only when it equals the size; a value that is already lower is kept. It
        /// then redraws the text and bar and sets the prize text to 0.
        /// </summary>
        protected void ResetProgressive()
        {
            if (_currentProgress == _progressSize)
            {
                _currentProgress = 0;
            }

            if (_currentProgressTxt != null)
            {
                _currentProgressTxt.GetFormattedTextLine().Text = _currentProgress.ToString();
            }

            UpdateProgress(_currentProgress / (float)_progressSize);

            if (_prizeCoinsTxt != null)
            {
                _prizeCoinsTxt.GetFormattedTextLine().Text = "0";
            }
        }

        /// <summary>
        /// Ends the progressive round: it resets the bar, resumes any steps paused at full size and
        /// lifts the autospin pause set in StoppingSpin.
        /// </summary>
        protected virtual void OnGameEnded()
        {
            ResetProgressive();

            if (_progressMovementActivator != null)
            {
                _progressMovementActivator.Pause = false;
            }

            _reelsGame.SetPauseAutospins(false);
        }

        public virtual void Handle(Start message)
        {
            // The progress holder is hidden while a Start/End pair is in progress and restored to
            // its enabled state on End.
            _progressHolder?.PostStateMachineEventAsync("off");
        }

        public virtual void Handle(End message)
        {
            _progressHolder?.PostStateMachineEventAsync(_isEnabled ? "on" : "off");
        }

        /// <summary>
        /// Disposes the game component and drops scene and activator references; event handlers are
        /// detached in Unload, not here.
        /// </summary>
        public override void Dispose()
        {
            _progressiveGameComponent?.Dispose();

            _progressHolder = null;
            _targetPos = null;
            _progressSizeTxt = null;
            _currentProgressTxt = null;
            _prizeCoinsTxt = null;
            _promotionObj = null;
            _spinFeedback = null;
            _progressBar = null;
            _flyingObjActivator = null;
            _progressMovementActivator = null;
            _gameSceneBridge = null;

            base.Dispose();
        }
    }
}
