/*
 * Drives the Slot68 progress-bar animation after each spin. Special icons on the stopped reels
 * spawn stars that wait a fixed delay and then fly into the promotion object. A Santa symbol
 * spawns a feature holder that throws five more stars one after another. Each delivered star calls
 * UpdateProgress, which advances a step counter, lights one ladder per two steps and queues elf
 * steps that UpdateElfPosition plays one at a time. Both animation chains report to
 * OnFlyingObjectsDelivered, which uses a shared counter so the end-of-scatter work runs once. When
 * the progressive game is due on this spin, the elf's win state leads into OnReachProgressEnd, and
 * OnGameEnded later calls ResetProgressive, resumes autospins and releases the free-spins awaiter.
 */
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using MoveToObject = Evtero.Actions.Interval.MoveToObject;
using Evtero.Fsm;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Machines;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    /// <summary>
    /// Класс для анимации фишки на сцене. Также регистрирует игроку выигрыш по фичам Progressive и Promotions
    /// и запускает игру Promotions при заполнении прогресс бара.
    /// </summary>
    public class Slot68ProgressiveComponent : ProgressiveComponent
    {
        #region consts
        /// <summary>
        /// Symbol id searched for in viewReels to decide whether the Santa feature plays this spin.
        /// </summary>
        private const int SantaId = 17;
        
        /// <summary>
        /// Number of stars Santa loads and throws; the conveyor in AddSantaPromotions runs one step
        /// more than this.
        /// </summary>
        private const int SantaStarCount = 5;
        /// <summary>
        /// Milliseconds of idle delay before the elf stars start flying; it runs first in the
        /// sequence built by Run.
        /// </summary>
        private const int ElfThrowDelay = 1500;
        /// <summary>
        /// Flight time in milliseconds of each Santa star, shorter than the 600 ms used for elf
        /// stars.
        /// </summary>
        private const int SantaFlyingTime = 180;

        /// <summary>
        /// Flight time in milliseconds of each star sent from a special icon in Run.
        /// </summary>
        protected override int FlyingTime
        {
            get { return 600; }
        }

        private const string ElfEmptyState = "empty";
        private const string CollapseState = "collaps";
        private const string StarSoundState = "sound";
        private const string SantaSoundState = "fiveStars_snd";
        private const string DisableLadderState = "step_off";

        protected override int DeltaForPrepareBonus { get { return 7; } }

        /// <summary>
        /// Fractions of a symbol's width and height, added to the icon's column and row, that
        /// offset the star inside the icon's cell.
        /// </summary>
        protected readonly Vector2D ElfStarPos = new Vector2D(0.8f, 0.4f);
        /// <summary>
        /// Ladder ids are built from this pattern and a ladder index; index n covers progress steps
        /// 2n and 2n+1.
        /// </summary>
        protected const string LadderPattern = "ladder_{0}";
        protected const string EnableLadderState = "step_on";

        /// <summary>
        /// Idle state awaited after an even step (ElfMoveState); when its enter action finishes,
        /// the elf is placed on the next ladder.
        /// </summary>
        protected const string ElfAfterMoveState = "odd_idle";
        /// <summary>
        /// Idle state awaited after an odd step (ElfStepState).
        /// </summary>
        protected const string ElfAfterStepState = "even_idle";
        protected const string ElfMoveState = "even_step";
        protected const string ElfStepState = "odd_step";
        #endregion

        #region variables
        /// <summary>
        /// Position of feature holder
        /// </summary>
        private readonly Tuple<int, int> _featureHolderPos = new Tuple<int, int>(1, 2);

        /// <summary>
        /// Count of ladder items already switched on; UpdateProgress sets it to the step count
        /// divided by two at its end, and ResetProgress sets it to zero.
        /// </summary>
        protected int _enableProgressItems;

        /// <summary>
        /// Progress values waiting for the elf to animate them. UpdateProgress adds one per
        /// delivered star, and UpdateElfPosition takes them out in order.
        /// </summary>
        private readonly Queue<int> _elfStepQueue = new Queue<int>();
        /// <summary>
        /// Progress in whole steps, wrapping to 0 when it reaches _progressSize.
        /// </summary>
        protected int _accurateProgress;

        /// <summary>
        /// Number of star chains still running. Run adds one for the elf stars and one for Santa,
        /// and OnFlyingObjectsDelivered goes on only when its decrement reaches zero.
        /// </summary>
        private int _activatorCallbackCounter;
        /// <summary>
        /// Free-spins awaiter from the last Start message; OnGameEnded releases it.
        /// </summary>
        private ReelsEngine.Awaiter _freeSpinsAwaiter;

        private ActionActivator _santaFlyObjActivator;
        private readonly List<SceneObject> _santaFlyObjects = new List<SceneObject>();
        private SceneObject _santaGiftPos;
        private SlotFeatureHolder _featureHolder;
        protected SceneObject _starHolder;
        private SceneObject _elfFlash;
        private SceneObject _scene;

        /// <summary>
        /// Set by SpecialIconFound and reset at the start of Run; together with the Santa check, it
        /// decides whether ScatterInResult is sent.
        /// </summary>
        private bool _isElfFound;
        /// <summary>
        /// True while the elf is stepping through queued progress, so UpdateProgress only queues
        /// and the running chain picks up the new entry itself.
        /// </summary>
        private bool _isQueueProcessing;
        #endregion

        #region constructor
        public Slot68ProgressiveComponent(IProgressiveNameConvention nameConvention, string flyingObjSceneName, int specialIconId, int prizesQuantity)
            : base(nameConvention, flyingObjSceneName, specialIconId, prizesQuantity)
        { }
        #endregion

        #region base methods
        /// <summary>
        /// After base setup, caches the elf flash object under the promotion object and the scatter
        /// holder that elf stars are parented to; each stays null when its parent is missing.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (_promotionObj != null)
            {
                _elfFlash = _promotionObj.FindById<SceneObject>("elf_flash");
            }

            if (_gameScene != null)
            {
                _starHolder = _gameScene.FindById<SceneObject>("scatter_holder");
            }
        }

        /// <summary>
        /// Virtual factory for the progressive game component; Load subscribes OnGameEnded to the
        /// result, and a null result skips that step.
        /// </summary>
        public virtual ProgressiveGameComponent CreateProgressiveGameComponent(LoadContext context)
        {
            return new Slot68ProgressiveGameComponent(context.ResourceFactory, _gameScene, context.DoScatterRequestAsync, _prizesQuantity, context.EventAggregator, MachineEnvironment.SlotParams.SceneVersion);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _progressiveGameComponent = CreateProgressiveGameComponent(context);
            if (_progressiveGameComponent != null)
            {
                _progressiveGameComponent.OnGameEnded += OnGameEnded;
            }

            (_gameScene as GraphicsSlotGame<BaseReelsGame>).ExtraWinGained += OnExtraWinGained;
            // Kept as the parent scene for the Santa feature holder created in Run.
            _scene = context.Scene as SceneObject;
        }

        public override void Unload(LoadContext context)
        {
            // Nothing was set up when initialization did not complete, so unloading is skipped.
            if (!_isInitialized)
                return;

            if (_gameScene != null)
            {
                (_gameScene as GraphicsSlotGame<BaseReelsGame>).ExtraWinGained -= OnExtraWinGained;
            }

            // Santa stars still parented to the gift position are detached before the list is
            // cleared.
            if (_santaGiftPos != null && _santaFlyObjects != null)
            {
                //clear santa fly objects
                foreach (var flyObject in _santaFlyObjects)
                {
                    _santaGiftPos.RemoveChild(flyObject);
                }
                _santaFlyObjects.Clear();
            }

            // Elf stars that never finished flying are detached from the star holder; delivered
            // ones already removed themselves in their Done handler.
            for (var i = 0; i < _flyingObjects.Count; i++)
            {
                var flyObj = (SceneObject)_flyingObjects[i];
                _starHolder.RemoveChild(flyObj);
            }
            _flyingObjects.Clear();

            if (_santaFlyObjActivator != null)
            {
                _santaFlyObjActivator.Stop();
            }
            _scene = null;
            base.Unload(context);
        }

        /// <summary>
        /// Waits for the extra win's awaiter, then repeats the Run handling on the current
        /// SpinResult.
        /// </summary>
        private async void OnExtraWinGained(ReelsEngine.Awaiter awaiter, ExtraWinType extraWin, LevelChangedEventArgs args)
        {
            await awaiter;
            Run();
        }
        #endregion

        #region logic
        public override void Run(ReelsEngine.Awaiter<bool> awaiter = null)
        {
            // Cleared before the scan so ScatterInResult reflects only this spin's icons.
            _isElfFound = false;

            var result = SpinResult.ToSpinResponse();
            ParseProgressState(result);

            FindSpecialIcons(SpinResult.viewReels);

            // Any stars in _flyingObjects at this point are animated as one chain.
            if (_flyingObjects.Count != 0)
            {
                //Sends elf flying stars to the bag
                _activatorCallbackCounter++;

                //анимируем звезду/эльфёнка
                var flyingObjMovements = new List<AbstractIntervalAction>();
                for (var i = 0; i < _flyingObjects.Count; i++)
                {
                    var flyingObj = _flyingObjects[i] as SceneObject;
                    // Each star flies from its spawn cell to the promotion object with linear
                    // interpolation a + (b - a) * c.
                    var moveToSceneObject = new MoveToObject(_flyingObjects[i] as SceneObject, _promotionObj as SceneObject)
                    {
                        DurationInMilliseconds = FlyingTime
                    };
                    var moveAction = moveToSceneObject.WithInterpolateFunction((a, b, c) => a + (b - a) * c);

                    // A star stays hidden until its own flight starts; then it becomes visible and
                    // plays its flying and sound states.
                    moveAction.Beginning += () =>
                    {
                        flyingObj.Visible = true;
                        flyingObj.PostStateMachineEventAsync(_nameConvention.FlyingObjState);
                        flyingObj.PostStateMachineEventAsync(StarSoundState);
                    };

                    // On arrival, the star removes itself from both the list and the holder and
                    // advances the progress by one step.
                    moveAction.Done += () =>
                    {
                        flyingObj.Visible = false;
                        _flyingObjects.Remove(flyingObj);
                        _starHolder.RemoveChild(flyingObj);
                        UpdateProgress();
                    };

                    flyingObjMovements.Add(moveAction);
                }

                // A plain interval of ElfThrowDelay ms runs first, and then all stars fly at the
                // same time.
                var movements = new List<AbstractIntervalAction>
                {
                    new InterpolateIntervalAction<int> {DurationInMilliseconds = ElfThrowDelay},
                    new ParallelInterval(flyingObjMovements)
                };
                _flyingObjActivator = new ActionActivator(_game.FramePulse,
                    new SequenceInterval(movements));
                _flyingObjActivator.Action.Done += OnFlyingObjectsDelivered;
                _flyingObjActivator.Start();
            }

            //Checking and animating Santa on anticipation
            var symbolPos = SlotFeatureHolder.FindSpecialSymbol(SpinResult.viewReels, SantaId);

            // Either a special icon or the Santa symbol counts as a scatter in this result.
            if (_isElfFound || symbolPos.Item1 != -1)
            {
                ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessage(new ScatterInResult());
            }

            // Any Item1 other than -1 is treated as Santa being present; Item1 is also appended to
            // the "wild" state name below.
            if (symbolPos.Item1 != -1)
            {
                ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessageAsync(new InternalAnimation { Started = true });
                // Counts the Santa chain so OnFlyingObjectsDelivered waits for it as well as for
                // the elf stars.
                _activatorCallbackCounter++;

                //ставим авторежим на паузу
                _reelsGame.SetPauseAutospins(true);

                // The holder reports when its animation starts and ends; on the end,
                // AddSantaPromotions builds the Santa star chain.
                _featureHolder = new SlotFeatureHolder("slot/santa.object", _scene, _resourceFactory, MachineEnvironment.SlotParams.SceneVersion);

                _featureHolder.OnAnimDone += AddSantaPromotions;
                _featureHolder.OnAnimStart += OnSantaAppear;

                //animating santa
                var pos = ((SceneObject)_iconRendererObject).TransformModel.Position + new Vector2D(_reelConfig.SymbolSize.X * _featureHolderPos.Item2, 0);
                // Santa is placed two symbol widths to the right of the icon renderer's origin,
                // taken from _featureHolderPos.Item2.
                _featureHolder.Start(pos, "wild" + symbolPos.Item1);
            }
        }

        protected override void OnSpin()
        {
            // Stops the symbol animations started in SpecialIconFound before the reels spin again.
            _reelsGame.ReelEngine.StopAllAnimations();
            base.OnSpin();
        }

        /// <summary>
        /// Запускает анимацию выигрышной иконки, создаёт анимированную иконку, 
        /// которая летит в прогресс бар и соответствующий ей граф состояний, вешает на него нужные слушатели событий.
        /// </summary>
        /// <param name="i">Номер реила</param>
        /// <param name="j">Номер символа</param>
        protected override void SpecialIconFound(int i, int j)
        {
            // GetStopedEntity takes j first and i second, and the star position below uses j
            // horizontally and i vertically; for example, i = 1 and j = 2 give an offset of 2.8
            // symbol widths and 1.4 symbol heights.
            var ent = _reelsGame.ReelEngine.GetStopedEntity(j, i);
            _reelsGame.ReelEngine.StartAnimation(ent, string.Empty);

            var flyObj = _resourceFactory.Load<SceneObject>(_flyObjSceneName);
            if (flyObj != null)
            {
                _starHolder.AddChild(flyObj);
                flyObj.TransformModel.Position = (((SceneObject)_iconRendererObject).TransformModel.Position +
                                                  new Vector2D(_reelConfig.SymbolSize.X * (ElfStarPos.X + j), _reelConfig.SymbolSize.Y * (ElfStarPos.Y + i)));
                // Hidden until its flight begins in Run.
                flyObj.Visible = false;
                _flyingObjects.Add(flyObj);
            }

            //флаг о том, что есть выигрыш
            _isElfFound = true;
        }

        /// <summary>
        /// Подписка анимации санты
        /// </summary>
        private void OnSantaAppear(GameComponent holder)
        {
            // Unsubscribes itself so the sound plays once per holder.
            if (_featureHolder != null)
            {
                _featureHolder.OnAnimStart -= OnSantaAppear;
            }

            // Nothing plays when the holder or its santa_snd object is missing.
            var santaSndObj = holder != null ? holder.FindById<SceneObject>("santa_snd") : null;
            if (santaSndObj == null)
                return;

            santaSndObj.PostStateMachineEventAsync(SantaSoundState);
        }

        /// <summary>
        /// Загружает объекты в графе сцены у санты, запускает анимацию перемещения и продвигает прогрессбар.
        /// </summary>
        private void AddSantaPromotions(GameComponent holder)
        {
            // Unsubscribes itself so the star chain is built once per holder.
            if (_featureHolder != null)
            {
                _featureHolder.OnAnimDone -= AddSantaPromotions;
            }

            // Without a Gift_pos object, no Santa stars are created and no activator is started.
            var giftPos = holder != null ? holder.FindById<SceneObject>("Gift_pos") : null;
            if (giftPos == null)
                return;

            _santaGiftPos = giftPos;
            var montages = new List<AbstractIntervalAction>();
            // Loaded stars are parented to the gift position and kept in _santaFlyObjects so they
            // can be removed later.
            for (var i = 0; i < SantaStarCount; i++)
            {
                var flyObj = _resourceFactory.Load<SceneObject>(_flyObjSceneName);
                if (flyObj != null)
                {
                    giftPos.AddChild(flyObj);
                    _santaFlyObjects.Add(flyObj);
                }
            }

            // Builds SantaStarCount + 1 parallel steps, in which step k shows star k while star k
            // - 1 flies to the promotion object. With five stars, step 0 only shows star 0 and
            // step 5 only flies star 4, so each star appears one step before it flies.
            for (var iConveyor = 0; iConveyor < SantaStarCount + 1; iConveyor++)
            {
                var conveyorActions = new List<AbstractIntervalAction>();

                if (iConveyor < SantaStarCount)
                {
                    var flyingObject = _santaFlyObjects[iConveyor];
                    var state = flyingObject.StateMachine.FindStateById(_nameConvention.FlyingObjState);
                    if (state != null)
                    {
                        conveyorActions.Add(state.EnterAction);
                    }

                    state = flyingObject.StateMachine.FindStateById("get");
                    if (state != null)
                    {
                        conveyorActions.Add(state.EnterAction);
                    }
                }

                var iMove = iConveyor - 1;
                if (iMove >= 0)
                {
                    var flyingObject = _santaFlyObjects[iMove];
                    var moveToSceneObject = new MoveToObject(flyingObject, (SceneObject)_promotionObj)
                    {
                        DurationInMilliseconds = SantaFlyingTime
                    };
                    var moveAction = moveToSceneObject.WithInterpolateFunction((a, b, c) => a + (b - a) * c);

                    moveAction.Beginning += () =>
                    {
                        flyingObject.PostStateMachineEventAsync(StarSoundState);
                    };

                    // Each arrival advances the progress by one step; the star is hidden but stays
                    // parented until OnFlyingObjectsDelivered removes it.
                    moveAction.Done += () =>
                    {
                        UpdateProgress();
                        flyingObject.Visible = false;
                    };

                    conveyorActions.Add(moveAction);
                }

                montages.Add(new ParallelInterval(new List<AbstractIntervalAction>(conveyorActions)));
            }

            // Uses the same completion handler as the elf stars, matched by the counter increment
            // made in Run.
            _santaFlyObjActivator = new ActionActivator(_game.FramePulse, new SequenceInterval(montages));
            _santaFlyObjActivator.Action.Done += OnFlyingObjectsDelivered;
            _santaFlyObjActivator.Start();
        }

        /// <summary>
        /// Action is triggered when all flying objects have been delivered to their positions by activator
        /// </summary>
        protected override void OnFlyingObjectsDelivered()
        {
            // When both chains ran, this returns early until the second one finishes.
            if (--_activatorCallbackCounter != 0)
            {
                return;
            }

            if (_flyingObjActivator != null)
            {
                _flyingObjActivator.Action.Done -= OnFlyingObjectsDelivered;
                _flyingObjActivator = null;
            }

            // A Santa run ends with the collapse state, and the scatter or progressive finish
            // waits for OnSantaCollapsed.
            if (_santaFlyObjActivator != null)
            {
                _santaFlyObjActivator.Action.Done -= OnFlyingObjectsDelivered;
                _santaFlyObjActivator = null;

                if (_featureHolder != null && _featureHolder.Holder != null && ((SceneObject)_featureHolder.Holder).StateMachine != null)
                {
                    var state = ((SceneObject)_featureHolder.Holder).StateMachine.FindStateById(CollapseState);
                    if (state != null)
                    {
                        state.EnterAction.Done += OnSantaCollapsed;
                    }
                    _featureHolder.Holder.PostStateMachineEventAsync(CollapseState);
                }
            }
            else if (IsProgressiveGameOnSpin)
            {
                // With the progressive game due on this spin, the elf's win state plays first.
                StartFinishElfAnim();
            }
            else
            {
                ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessageAsync(new ScatterIsFinished());
            }

            // Shows _currentProgress, replacing the step value written by UpdateProgress.
            if (_currentProgressTxt != null)
            {
                _currentProgressTxt.GetFormattedTextLine().Text = _currentProgress.ToString();
            }

            //recycling santa stars
            foreach (var flyObj in _santaFlyObjects)
            {
                // When Santa did not run the list is empty, so _santaGiftPos is not touched.
                _santaGiftPos.RemoveChild(flyObj);
            }
            _santaFlyObjects.Clear();
        }

        /// <summary>
        /// Runs when the enter action of the Santa collapse state finishes.
        /// </summary>
        private void OnSantaCollapsed()
        {
            if (_featureHolder != null)
            {
                _featureHolder.Dispose();
                _featureHolder = null;
            }

            // When the progressive game follows, autospins stay paused until OnGameEnded resumes
            // them.
            if (IsProgressiveGameOnSpin)
            {
                StartFinishElfAnim();
            }
            else
            {
                ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessageAsync(new ScatterIsFinished());
                ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessageAsync(new InternalAnimation { Started = false } );
                //restore autospins
                _reelsGame.SetPauseAutospins(false);
            }
        }

        private void StartFinishElfAnim()
        {
            // Waits for the elf's win state to exit before calling OnReachProgressEnd; the handler
            // removes itself so it fires once.
            var finish = ((SceneObject)_promotionObj).StateMachine.FindStateById<AbstractState>(_nameConvention.WinState);

            Action finishAction = null;
            finishAction = () =>
            {
                finish.Exited -= finishAction;
                OnReachProgressEnd();
            };
            finish.Exited += finishAction;

            _promotionObj.PostStateMachineEventAsync(_nameConvention.WinState);
            _targetPos.PostStateMachineEventAsync(_nameConvention.WinState);
        }

        /// <summary>
        /// The default -1 means one star arrived: the step counter rises by one and wraps, so with
        /// _progressSize 20 a value of 19 becomes 0. Any other value is a fraction that sets the
        /// starting position, rounded to the nearest step, so 0.5 of 20 gives 10.
        /// </summary>
        protected override void UpdateProgress(float progress = -1)
        {
            //если апдейтим пометку прогресса
            if (progress == -1)
            {
                _accurateProgress = (++_accurateProgress) % _progressSize;
                _elfStepQueue.Enqueue(_accurateProgress);
                progress = (float) (_accurateProgress) / _progressSize;
            }
            else //если инициализируем стартовое положение
            {
                _accurateProgress = (int) (progress * _progressSize + 0.5f);
            }

            if (_currentProgressTxt != null)
            {
                _currentProgressTxt.GetFormattedTextLine().Text = _accurateProgress.ToString();
            }

            // The elf flashes only after initialization, so setting the start position does not
            // make it flash.
            if (_isInitialized)
            {
                //мигание эльфика
                _elfFlash?.PostStateMachineEventAsync("flash");
            }


            //включаем переходы 
            var progressPosition = _accurateProgress / 2;
            // Each ladder covers two steps, so 7 steps light ladders 0 to 2. A count lower than
            // the ladders already lit means the counter wrapped or was reset, so every ladder is
            // switched off and relit from 0.
            if (progressPosition < _enableProgressItems)
            {
                ResetProgress();
            }

            for (var i = _enableProgressItems; i < progressPosition; i++)
            {
                var ladderItem = _gameScene.FindById<SceneObject>(String.Format(LadderPattern, i));
                ladderItem?.PostStateMachineEventAsync(EnableLadderState);
            }
            _enableProgressItems = progressPosition;

            if (!_isQueueProcessing)
            {
                UpdateElfPosition();
            }
        }

        /// <summary>
        /// Before initialization, the elf jumps straight to the ladder at _enableProgressItems with
        /// an idle state chosen by the parity of _currentProgress. After that it animates one
        /// queued step: for example, step 7 targets ladder 3 and, being odd, plays ElfStepState.
        /// When the matching idle state's enter action finishes, the elf is set onto that ladder
        /// and the next queued step starts.
        /// </summary>
        protected void UpdateElfPosition()
        {
            var promotion = _promotionObj as SceneObject;

            if (!_isInitialized)
            {
                var nextLadder = _gameScene.FindById<SceneObject>(String.Format(LadderPattern, _enableProgressItems));
                if (nextLadder != null)
                {
                    promotion.TransformModel.Position = nextLadder.TransformModel.Position;

                    promotion.PostStateMachineEventAsync(_currentProgress%2 == 0 ? ElfAfterMoveState : ElfAfterStepState);
                }
            }
            else
            {
                if (_elfStepQueue.Count == 0)
                {
                    return;
                }

                var nextStep = _elfStepQueue.Dequeue();
                var nextLadder = _gameScene.FindById<SceneObject>(String.Format(LadderPattern, nextStep/2));
                if (nextLadder == null)
                {
                    return;
                }

                // Set only once a ladder is found, and cleared when the queue is empty after a
                // step.
                _isQueueProcessing = true;

                bool isMoving = nextStep%2 == 0;

                var postPromotion = promotion.StateMachine.FindStateById<AbstractState>(isMoving ? ElfAfterMoveState : ElfAfterStepState);
                if (postPromotion != null)
                {
                    Action onEnd = null;

                    onEnd =
                        () =>
                        {
                            postPromotion.EnterAction.Done -= onEnd;
                            promotion.TransformModel.Position = nextLadder.TransformModel.Position;
                            if (_elfStepQueue.Count != 0)
                            {
                                UpdateElfPosition();
                            }
                            else
                            {
                                _isQueueProcessing = false;
                            }
                        };

                    postPromotion.EnterAction.Done += onEnd;
                }

                if (promotion != null)
                {
                    // Posted after the idle state's handler is attached, so that handler catches
                    // its completion.
                    promotion.PostStateMachineEvent(isMoving ? ElfMoveState : ElfStepState);
                }
            }
        }

        /// <summary>
        /// Resumes autospins that stayed paused for the progressive game, releases the stored
        /// free-spins awaiter, animates any queued elf steps and reports the scatter as finished.
        /// </summary>
        protected override void OnGameEnded()
        {
            // включаем авторежим
            ResetProgressive();
            _reelsGame.SetPauseAutospins(false);
            if (_freeSpinsAwaiter != null)
                _freeSpinsAwaiter.Release();

            UpdateElfPosition();

            ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessageAsync(new ScatterIsFinished());
        }

        protected void ResetProgress()
        {
            // Switches off ladders from ladder_0 upward, stopping at the first missing id or after
            // 100.
            for (int i = 0; i < 100; i++)
            {
                var ladder = _gameScene.FindById<SceneObject>(String.Format(LadderPattern, i));

                if (ladder == null)
                {
                    break;
                }

                ladder.PostStateMachineEventAsync(DisableLadderState);
            }

            // The elf is emptied and moved back to the progress-bar start object before its idle
            // state is posted.
            _promotionObj.PostStateMachineEventAsync(ElfEmptyState);

            //места под первый забор в графе сцены + новые лестницы
            var listStartObject = _gameScene.FindById<SceneObject>(_nameConvention.ProgressBar);
            ((SceneObject) _promotionObj).TransformModel.Position = listStartObject.TransformModel.Position;

            _promotionObj.PostStateMachineEventAsync(ElfAfterMoveState);

            _enableProgressItems = 0;
        }

        public override void Handle(Start message)
        {
            base.Handle(message);
            // Stored so OnGameEnded can release it.
            _freeSpinsAwaiter = message.Awaiter;

            // With the progressive game due on this spin, an extra reference is taken, which the
            // Release in OnGameEnded matches.
            if (IsProgressiveGameOnSpin)
            {
                _freeSpinsAwaiter.AddRef();
            }
        }

        public override void Handle(End message)
        {
            base.Handle(message);
            // Cleared so an OnGameEnded after free spins end releases nothing.
            _freeSpinsAwaiter = null;
        }

        /// <summary>
        /// Disposes a Santa holder that is still alive and drops cached references before base
        /// disposal.
        /// </summary>
        public override void Dispose()
        {
            if (_featureHolder != null)
            {
                _featureHolder.Dispose();
                _featureHolder = null;
            }

            _freeSpinsAwaiter = null;
            _starHolder = null;

            base.Dispose();
        }
        #endregion
    }
}
