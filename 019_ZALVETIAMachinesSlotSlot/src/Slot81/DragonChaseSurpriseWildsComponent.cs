/*
 * Plays the dragon surprise-wilds feature on spin stops. After each spin request it records which
 * reel cells the response marks as wild. On the stop transitions it queues one or two dragon run
 * animations that lay those wilds. When the reels stop it switches those cells to another
 * drawable. MakeRequestOnParamedExited fills _positions and the shared DragonChaseUtils mode, the
 * lazy animation built in AddAnimationOnTransition reads them, and OnSlotStop consumes and clears
 * them. The init, scatter and end-of-free-spins handlers keep the static dragon and pipe nodes in
 * the state that matches the free-spins mode. Load must run before Initialize, which adds the
 * scenes Load starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Scene.V1;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal class DragonChaseSurpriseWildsComponent : SlotComponent
    {
        private BaseReelsGame _reelsGame;

        private IResourceFactory _resourceFactory;

        private SlotsGame _game;

        private CancellationTokenSource _cancellationTokenSource;

        private ReelEngine _reelEngine;

        private IIconModel _iconModel;

        private GameEnvironment _gameEnvironment;

        private DragonChaseSceneLoader _sceneLoader;

        private DragonChaseFeatureHolder _dragonsHolder;

        private readonly List<Tuple<int, int, int>> _positions = new List<Tuple<int, int, int>>(); // h, w, idx

        private WaitAction _waitBlueDragonAction;

        private WaitAction _waitRedDragonAction;

        private WaitAction _startFreeSpinsAction;

        private readonly Random _random = new Random();

        private ResponseWrapper _responseWrapper;

        private IGraphicsSlotParams _slotParams;

        private const string RUN_PATTERN = "run_{0}";

        private DragonChaseWildIconsRandomizer _iconsRandomizer;

        private AbstractNode _animBlueDragonScene;

        private AbstractNode _animRedDragonScene;

        private GameComponent _slotScene;

        private AbstractNode _dragonStatic;

        private AbstractNode _pipe;

        private GameComponent _sounds;

        private SoundPlayerNode _dragonGrowlSound;

        private SoundPlayerNode _dragonBackRunSound;

        private DragonChaseWildsManager _wildsBlueManager;

        private DragonChaseWildsManager _wildsRedManager;

        private DragonChaseUtils _utils;

        private bool _isOrdinarySpinsDragon;

        private EmptyIntervalAction _disableControllsAction;

        private EmptyIntervalAction _enableControllsAction;

        private int _pipeDrawOrder;

        private int _dragonStaticDrawOrder;

        private IContentProvider _contentProvider;

        /// <summary>
        /// Stores the context services and starts loading the blue and red dragon animation scenes
        /// at once, so both nodes exist when Initialize adds them to the dragon holder.
        /// </summary>
        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _resourceFactory = context.ResourceFactory;
            _game = context.Game as SlotsGame;
            _slotScene = context.Scene;
            _gameEnvironment = context.GameEnvironment;
            _cancellationTokenSource = context.CancellationTokenSource;
            _responseWrapper = context.ResponseWrapper;
            _slotParams = context.SlotParams;
            _sounds = context.SoundsScene;

            _dragonsHolder = new DragonChaseFeatureHolder(context.GameScene);
            _sceneLoader = new DragonChaseSceneLoader(_game, _resourceFactory, _cancellationTokenSource);
            _animBlueDragonScene = _sceneLoader.StartLoad(DragonsType.Blue);
            _animRedDragonScene = _sceneLoader.StartLoad(DragonsType.Red);

            _contentProvider = context.ContentProvider;
        }

        /// <summary>
        /// Hooks the game state machine; Dispose removes every handler attached here.
        /// </summary>
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedExited;
            GameStateMachine.InitGame.ParamedEntered += InitGameOnParamedEntered;
            GameStateMachine.EndOfFreeSpins.Entered += EndOfFreeSpinsOnEntered;
            GameStateMachine.Scatter.Exited += ScatterOnExited;
        }

        /// <summary>
        /// Resolves scene nodes by id, builds the reusable interval actions and replaces the stop
        /// animations of five transitions. _iconsRandomizer is created after the lambdas that use
        /// it, which works because they only read it when an action begins.
        /// </summary>
        public override void Initialize()
        {
            _utils = DragonChaseUtils.Create();

            _iconModel = _gameEnvironment.IconModel;

            _reelEngine = _reelsGame.ReelEngine;

            _dragonsHolder.Initialise(_slotScene.FindById<AbstractNode>("dragon_placeholder").Root);

            _dragonStatic = _slotScene.FindById<AbstractNode>("dragon");
            _pipe = _slotScene.FindById<AbstractNode>("way");
            // The original draw orders are kept so DragonAnimation can restore the pipe after
            // raising it above the static dragon in Double mode.
            _pipeDrawOrder = _pipe.DrawOrder;
            _dragonStaticDrawOrder = _dragonStatic.DrawOrder;

            var soundFromDragonGrowl = _sounds.FindById<AbstractNode>("dragonGrow");
            // Only the first child of each sound node is used; if it is not a SoundPlayerNode the
            // field stays null, and PlayDragonGrowSound checks for that.
            _dragonGrowlSound = soundFromDragonGrowl.Children[0] as SoundPlayerNode;
            var soundFromDragonBack = _sounds.FindById<AbstractNode>("dragonBack");
            _dragonBackRunSound = soundFromDragonBack.Children[0] as SoundPlayerNode;

            _disableControllsAction = new EmptyIntervalAction();
            // These actions do no work of their own and only post a message when they begin:
            // PopupIsOpened before the dragon sequence and Decelerate after it.
            _disableControllsAction.Beginning += () =>
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
            };

            _enableControllsAction = new EmptyIntervalAction();
            _enableControllsAction.Beginning += () =>
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>();
            };

            _waitBlueDragonAction = new WaitAction();
            _waitBlueDragonAction.Beginning += () =>
            {
                // Blue picks a random run way: Random.Next(1, 4) yields 1, 2 or 3, and
                // DragonAnimation then posts run_0, run_1 or run_2 to the blue animation scene.
                DragonAnimation(_waitBlueDragonAction, DragonsType.Blue, _random.Next(1, 4), 999,
                                _iconsRandomizer.BlueIcons, _animBlueDragonScene, _wildsBlueManager, "blue");
            };

            _waitRedDragonAction = new WaitAction();
            _waitRedDragonAction.Beginning += () =>
            {
                // Red always uses way 1, so its animation scene always plays run_0.
                DragonAnimation(
                                _waitRedDragonAction, DragonsType.Red, 1, 999, _iconsRandomizer.RedIcons, _animRedDragonScene,
                                _wildsRedManager, "red");
            };

            _startFreeSpinsAction = new WaitAction();
            _startFreeSpinsAction.Beginning += StartFreeSpinsActionOnBeginning;

            // Only the regular, begin-free-spin and free-spin stops re-enable controls after the
            // dragons; the bonus and scatter stops pass false.
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBonus, false);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopScatter, false);


            // The blue scene gets draw order 1001 and red gets 1000, while the run scenes loaded
            // in DragonAnimation use 999.
            _dragonsHolder.AddChild(_animBlueDragonScene, 1001);
            _dragonsHolder.AddChild(_animRedDragonScene, 1000);
            _iconsRandomizer = new DragonChaseWildIconsRandomizer();

            CreateWildsManagers();

            _reelEngine.SlotsStoped += OnSlotStop;
        }
        
        /// <summary>
        /// Both wild managers share one video object. Its video comes from icon 20's sprite, and
        /// the managers' timing is that icon's activation action length, so the laid wilds follow
        /// that icon's animation.
        /// </summary>
        private void CreateWildsManagers()
        {
            var baseWildIcons = _iconModel.Icon(20, true);
            var activationAction = baseWildIcons.CollectParallelAction();
            var activationDuration = (int)activationAction.DurationInMilliseconds;
            // Expects the icon's first child to hold a VideoSpriteNode as its first child; any
            // other layout leaves spriteNode null.
            var spriteNode = baseWildIcons.GetChildren().First().GetChildren()[0] as VideoSpriteNode;
            var videoName = spriteNode.VideoName;
             
            var videoObject = new VideoSceneObject(_game,
                (IHierarchicContentManager) _contentProvider.Get("slot").ContentManager, null) 
            {
                VideoName = videoName,
                DrawOrder = -1
            };

            _slotScene.AddChild(videoObject);

            // Each manager's count is the column count squared, for example 25 for five columns.
            var count = _slotParams.SlotColumns * _slotParams.SlotColumns;

            var hierarchicContentManager = (IHierarchicContentManager) _contentProvider.Get("slot").ContentManager;
            _wildsBlueManager = new DragonChaseWildsManager(_game, hierarchicContentManager, _iconModel,
                _animBlueDragonScene, videoObject.VideoPlayer, activationDuration, count);

            _wildsRedManager = new DragonChaseWildsManager(_game, hierarchicContentManager, _iconModel,
                _animRedDragonScene, videoObject.VideoPlayer, activationDuration, count);
        }

        /// <summary>
        /// Restores the static dragon when the game loads. With no free spins the mode is 0;
        /// otherwise the response's mode id picks the state name through GetDragonStateName. Mode
        /// One also sets the pipe to blue.
        /// </summary>
        private void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            var mode = current.FreeSpins.Count == 0 ? 0 : current.freeSpinModeId;
            var state = _utils.GetDragonStateName(mode);
            _dragonStatic.PostStateMachineEvent(state);
            if (mode == (int) DragonsFreeSpinsMode.One)
                _pipe.PostStateMachineEvent("blue");
        }

        /// <summary>
        /// After a scatter, flags that the free-spins intro must play on the next stop animation.
        /// It does this only when the response starts free spins and the dragon is still gold, so
        /// nothing happens once the intro has moved the dragon off gold.
        /// </summary>
        private void ScatterOnExited()
        {
            var current = GameStateMachine.Scatter.CurrentResponse;
            var mode = _utils.GetFreeSpinsMode(current.freeSpinModeId, current.FreeSpins.Count);

            if (mode == DragonsFreeSpinsMode.None || _dragonStatic.GetActiveStateId() != "gold")
                return;

            _utils.IsStartFreeDragon = true;
            // Mode One lights the pipe blue now; Double switches the static dragon to double_gold
            // and leaves the pipe as it is.
            switch (mode)
            {
                case DragonsFreeSpinsMode.One:
                    _pipe.PostStateMachineEvent("blue");
                    break;
                case DragonsFreeSpinsMode.Double:
                    _dragonStatic.PostStateMachineEvent("double_gold");
                    break;
            }
        }

        /// <summary>
        /// Returns both nodes to their base-game states when free spins end.
        /// </summary>
        private void EndOfFreeSpinsOnEntered()
        {
            _pipe.PostStateMachineEvent("default");
            _dragonStatic.PostStateMachineEvent("gold");
        }

        /// <summary>
        /// Runs once the spin response is known. The shared utils record the dragon mode, and only
        /// when wilds exist are the previous positions and icon split discarded and rebuilt.
        /// </summary>
        private void MakeRequestOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            _utils.CheckForWilds(_responseWrapper.SpinResult);
            if (_utils.DragonMode == DragonsFreeSpinsMode.None)
                return;

            _positions.Clear();

            _iconsRandomizer.Clear();


            foreach (var wildId in _responseWrapper.SpinResult.wildIconInfo.wildIds)
            {
                // Splits the id over SlotColumns: with 5 columns, id 7 gives h = 2 and w = 1,
                // which is then read as ViewReels[2][1].
                var h = wildId % _slotParams.SlotColumns;
                var w = wildId / _slotParams.SlotColumns;

                // Cells whose view symbol is already 2 are left out, so they get neither a dragon
                // wild nor the drawable switch in OnSlotStop.
                if (current.ViewReels[h][w] != 2)
                {
                    _positions.Add(new Tuple<int, int, int>(h, w, wildId));
                }
            }
        }

        /// <summary>
        /// Wraps the transition's existing action in a lazy animation built when the transition
        /// runs, so it sees the mode and positions recorded for the current spin. The original
        /// action always plays last.
        /// </summary>
        private void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition,
            bool isNeedEnableControlls = true)
        {
            var currentAnimation = transition.Action;
            transition.SetLazyAnimation(() =>
            {
                var currentResponse = GameStateMachine.Scatter.CurrentResponse;
                // Called before the mode check because it also sets _isOrdinarySpinsDragon, which
                // the else branch and DragonAnimation read.
                var startFreeSpinsAction = GetStartFreeSpinsAction(currentResponse);
                if (_utils.DragonMode != DragonsFreeSpinsMode.None)
                {
                    // The wait actions are reused across spins; Skip is cleared here and set again
                    // by DragonAnimation when its steps complete.
                    _waitBlueDragonAction.Skip = false;
                    _waitRedDragonAction.Skip = false;

                    var allDramAnimation = new List<AbstractIntervalAction>
                    {
                        _disableControllsAction, startFreeSpinsAction
                    };

                    // ToList makes a new list, so the ids the randomizer removes never leave
                    // _positions.
                    var ids = _positions.Select(t => t.Item3).ToList();

                    // Double mode splits the wilds between two dragons, blue then red; otherwise
                    // the blue dragon takes them all.
                    if (_utils.DragonMode == DragonsFreeSpinsMode.Double)
                    {
                        _iconsRandomizer.Run(ids, true);
                        allDramAnimation.Add(_waitBlueDragonAction);
                        allDramAnimation.Add(_waitRedDragonAction);
                    }
                    else
                    {
                        _iconsRandomizer.Run(ids, false);
                        allDramAnimation.Add(_waitBlueDragonAction);
                        // A blue dragon run while freeSpinModeId is negative is followed by a step
                        // that sets the static dragon back to gold.
                        if (_isOrdinarySpinsDragon)
                        {
                            var emptyIntervalAction = new EmptyIntervalAction();
                            emptyIntervalAction.Beginning += () => _dragonStatic.PostStateMachineEvent("gold");
                            allDramAnimation.Add(emptyIntervalAction);
                        }
                    }

                    if (isNeedEnableControlls)
                        allDramAnimation.Add(_enableControllsAction);

                    return new SequenceInterval(
                        new SequenceInterval(allDramAnimation),
                        currentAnimation);
                }

                // Without dragon wilds, the intro still plays when GetStartFreeSpinsAction
                // returned the WaitAction rather than an empty placeholder. It is then framed by
                // disabling and re-enabling controls, even on transitions that passed false.
                if (startFreeSpinsAction is WaitAction)
                    return new SequenceInterval(_disableControllsAction, startFreeSpinsAction, _enableControllsAction,
                        currentAnimation);

                return currentAnimation;
            });
        }

        /// <summary>
        /// Runs one dragon as an async chain of state-machine events. It loads the run scene for
        /// the way, sets the static dragon and pipe, steps through run_0 to run_3 and starts the
        /// wild manager after the second step. It then restores the static dragon and removes the
        /// scene. Because it is async void and started from an action's Beginning event, setting
        /// waitAction.Skip is its only completion signal.
        /// </summary>
        private async void DragonAnimation(WaitAction waitAction, DragonsType dragonsType, int wayIndex, int drawOrder,
            IEnumerable<int> positions,
            AbstractNode activeAnimScene, DragonChaseWildsManager dragonChaseWildsManager, string pipeState)
        {
            try
            {
                var loadedScene = await _sceneLoader.StartLoadAsync(dragonsType, wayIndex);
                _dragonsHolder.AddChild(loadedScene, drawOrder);

                // While a dragon runs, the static dragon shows the other colour; in mode One it
                // shows default instead.
                var backState = dragonsType == DragonsType.Blue ? "red" : "blue";
                // Captured before any change so the static dragon can be returned to this state at
                // the end.
                var currentState = _dragonStatic.GetActiveStateId();

                switch (_utils.DragonMode)
                {
                    case DragonsFreeSpinsMode.One:
                        backState = "default";
                        break;
                    case DragonsFreeSpinsMode.Double:
                        // In Double mode the pipe is drawn just above the static dragon until the
                        // draw order is restored near the end.
                        _pipe.DrawOrder = _dragonStaticDrawOrder + 1;
                        var head = loadedScene.FindById<AbstractNode>("head");
                        head?.PostStateMachineEvent("show");
                        break;
                }

                // Wilds are prepared before the animation scene becomes visible and started only
                // after the first two run steps.
                dragonChaseWildsManager.Prepare(positions);


                Utils.SetVisibility(activeAnimScene, true);

                var runIndex = 0;

                _dragonStatic.PostStateMachineEvent(backState);
                _pipe.PostStateMachineEvent(pipeState);

                await RunDragon(loadedScene, runIndex++);
                activeAnimScene.PostStateMachineEvent("default");
                activeAnimScene.PostStateMachineEvent(string.Format(RUN_PATTERN, wayIndex - 1));
                await RunDragon(loadedScene, runIndex++);

                dragonChaseWildsManager.Run();

                // The growl starts with the last two run steps, and the back-run sound is chained
                // to follow it.
                PlayDragonGrowSound(true);
                await RunDragon(loadedScene, runIndex++);
                await RunDragon(loadedScene, runIndex);

                // True only for the blue dragon when _isOrdinarySpinsDragon is set. In Double mode
                // the blue dragon leaves the pipe state for the red one to reset.
                var needToTransformFromBlueToGold = dragonsType == DragonsType.Blue && _isOrdinarySpinsDragon; 
                if (needToTransformFromBlueToGold || dragonsType == DragonsType.Red)
                    _pipe.PostStateMachineEvent("default");

                if (needToTransformFromBlueToGold)
                    await TransformFromBlueToGoldAnimation(loadedScene, currentState);
                else
                {
                    _dragonStatic.PostStateMachineEvent(currentState);
                    _dragonsHolder.RemoveChild(loadedScene);
                }

                // Restores the draw order raised in Double mode, then marks the wait action as
                // done.
                _pipe.DrawOrder = _pipeDrawOrder;
                waitAction.Skip = true;
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Shows the static dragon as blue and replaces the run scene with the finish scene for the
        /// length of its anim state. It then puts the static dragon back to the state captured in
        /// DragonAnimation.
        /// </summary>
        private async Task TransformFromBlueToGoldAnimation(AbstractNode loadedScene, string currentState)
        {
            _dragonStatic.PostStateMachineEvent("blue");
            _dragonsHolder.RemoveChild(loadedScene);
            var finishDragonScene = await _sceneLoader.StartLoadAsync(DragonsType.FinishDragon, 1);
            var sceneDuration = GetSceneDuration(finishDragonScene as ControlNode);
            _dragonsHolder.AddChild(finishDragonScene);
            await GameTimer.Wait(sceneDuration);
            _dragonStatic.PostStateMachineEvent(currentState);
            _dragonsHolder.RemoveChild(finishDragonScene);
        }

        /// <summary>
        /// Posts run_{runIndex} and returns the engine's task, so awaiting it orders the run steps
        /// one after another.
        /// </summary>
        private static Task RunDragon(AbstractNode loadedScene, int runIndex)
        {
            return loadedScene.PostStateMachineEventAsync(string.Format(RUN_PATTERN, runIndex));
        }

        /// <summary>
        /// Returns the reusable intro action when a scatter flagged free spins, or when wilds
        /// appear while freeSpinModeId is negative; otherwise it returns an empty action. It
        /// consumes the scatter flag so the intro plays once, and it updates _isOrdinarySpinsDragon
        /// on every call.
        /// </summary>
        private AbstractIntervalAction GetStartFreeSpinsAction(SpinResponse currentResponse)
        {
            _isOrdinarySpinsDragon = _utils.DragonMode != DragonsFreeSpinsMode.None && currentResponse.freeSpinModeId < 0;

            if (_utils.IsStartFreeDragon || _isOrdinarySpinsDragon)
            {
                _utils.IsStartFreeDragon = false;
                _startFreeSpinsAction.Skip = false;
                return _startFreeSpinsAction;
            }

            return new EmptyIntervalAction();
        }

        /// <summary>
        /// Plays the free-spins intro scene chosen by the absolute mode id, so -2 and 2 both load
        /// scene 2. It holds that scene for its anim duration, then sets the static dragon to the
        /// mode's free-game state and marks the action as done.
        /// </summary>
        private async void StartFreeSpinsActionOnBeginning()
        {
            try
            {
                var freeSpinsModeIndex = Math.Abs(GameStateMachine.Scatter.CurrentResponse.freeSpinModeId);
                var loadedScene = await _sceneLoader.StartLoadAsync(DragonsType.StartFreeSpins, freeSpinsModeIndex);
                var sceneDuration = GetSceneDuration(loadedScene as ControlNode);
                _dragonsHolder.AddChild(loadedScene);

                // The static dragon stays in default while the intro scene plays.
                _dragonStatic.PostStateMachineEvent("default");

                await GameTimer.Wait(sceneDuration);
                var freeGameStateName = _utils.GetDragonStateName(freeSpinsModeIndex);
                _dragonStatic.PostStateMachineEvent(freeGameStateName);
                _dragonsHolder.RemoveChild(loadedScene);
                _startFreeSpinsAction.Skip = true;
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Requires a ControlNode whose state machine has an anim state; the enter action's length
        /// in milliseconds is truncated to int.
        /// </summary>
        private static int GetSceneDuration(ControlNode loadedScene)
        {
            return (int)loadedScene.StateMachine.FindStateById<AbstractState>("anim").EnterAction.DurationInMilliseconds;
        }

        /// <summary>
        /// Returns at once when the growl node was not a SoundPlayerNode. The back-run sound is
        /// handed to a fire-once subscription on the growl player's PlayingFinished event, with
        /// both the add and remove delegates supplied.
        /// </summary>
        private void PlayDragonGrowSound(bool isPlayNextSound)
        {
            if (_dragonGrowlSound == null)
                return;

            _dragonGrowlSound.Play();

            if (!isPlayNextSound)
                return;

            Action action = () => _dragonBackRunSound?.Play();

            EventUtils.SubscribeFireOnceEvent(a => _dragonGrowlSound.Player.PlayingFinished += a,
                a => _dragonGrowlSound.Player.PlayingFinished -= a,
                action);
        }

        /// <summary>
        /// When the reels stop, every recorded wild cell with a stopped entity gets drawable index
        /// 21. Both dragon animation scenes are then reset and hidden, and all per-spin wild state
        /// is cleared. With no positions it returns before any of that.
        /// </summary>
        private void OnSlotStop()
        {
            if (_positions.Count <= 0)
                return;

            foreach (var p in _positions)
            {
                var entity = _reelEngine.GetStopedEntity(p.Item1, p.Item2);
                if (entity == null)
                    continue;

                var drawableIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                entity.Set(drawableIdx, 21);
            }

            _animBlueDragonScene.PostStateMachineEvent("default");
            _animRedDragonScene.PostStateMachineEvent("default");

            Utils.SetVisibility(_animBlueDragonScene, false);
            Utils.SetVisibility(_animRedDragonScene, false);

            _positions.Clear();
            _wildsBlueManager.Clear();
            _wildsRedManager.Clear();
        }

        /// <summary>
        /// Does nothing if the state machine was never set; otherwise it detaches every handler
        /// attached in Subscribe and Initialize.
        /// </summary>
        public override void Dispose()
        {
            if (GameStateMachine == null)
                return;

            GameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedExited;
            GameStateMachine.InitGame.ParamedEntered -= InitGameOnParamedEntered;
            GameStateMachine.EndOfFreeSpins.Entered -= EndOfFreeSpinsOnEntered;
            GameStateMachine.Scatter.Exited -= ScatterOnExited;
            _reelEngine.SlotsStoped -= OnSlotStop;
            base.Dispose();
        }
    }
}
