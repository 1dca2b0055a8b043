/*
 * Runs a post-spin cloning show for this slot. When a stopped spin has win lines and the cloning
 * flag in MagicShowUtils is set, Run plays those lines and asks the server for a respin through
 * MagicShowRespinRequestor. It then plays the show held in _currentAnimation.
 * UpdateCloningPositions compares the respin's view with the stopped view and turns the result
 * into (column, row, icon) triples. CurrentAnimationOnBeginning walks those triples: it throws a
 * fly item from the column-2 cell to each target cell along a Bezier curve, then redraws that
 * cell. Respin recovery takes the saved respin instead of requesting one and chains the same show
 * before resuming the state machine. Load must run before Initialize, and Initialize before Run,
 * because each reads fields the step before it set.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Slot.CheatArea;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Components.Praise;
    using ZALVETIA.Machines.Slot.Events;
    using ZALVETIA.Machines.Slot.Slot.Slot83.Respin;
    using ZALVETIA.Machines.Slot.SlotCommon;

    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using Evtero.Entities;
    using Evtero.Ext;
    using Evtero.Utils;

    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.V2ToV3Migration;

    using Components = Evtero.Scene.V3;

    using Tuple = System.Tuple;

    /// <summary>
    /// Run is the IRunnerComponent entry point. Animation exposes the WaitAction whose Beginning
    /// event starts the show, so any sequence holding it stays on it until the show sets Skip to
    /// true.
    /// </summary>
    internal class MagicShowIconsCloningComponent : SlotComponent, IRunnerComponent
    {
        #region Fields
        /// <summary>
        /// Both patterns are filled with GetFlyItemIndex's result. For example, icon 4 gives
        /// "fly_5" and "boom_5" when 5 is listed in FLY_ITEM_INDEXES, and "fly_0" and "boom_0" when
        /// it is not.
        /// </summary>
        private const string FlyPattern = "fly_{0}";
        private const string BoomPattern = "boom_{0}";
        private MagicShowGameStateMachine<SpinResponse> _stateMachine;
        /// <summary>
        /// Item1 is the column (reel index), Item2 the row, and Item3 the icon index drawn into
        /// that cell once the throw lands. UpdateCloningPositions replaces the list, and Run and
        /// the end of the show clear it.
        /// </summary>
        private List<Tuple<int, int, int>> _cloningPositions = new List<Tuple<int, int, int>>();
        private BaseReelsGame _reelsGame;
        private MagicShowRespinRequestor _respinRequestor;
        private MagicShowUtils _utils;
        /// <summary>
        /// A single WaitAction is reused by both Run and recovery. Its Skip flag is set false when
        /// the show begins, and true when the show ends or there is no column-2 entity to throw
        /// from.
        /// </summary>
        private WaitAction _currentAnimation;
        private GameEnvironment _gameEnvironment;
        private IIconModel _iconModel;
        private ReelEngine _reelEngine;
        private Slots.Common.IGameSession _gameSession;
        /// <summary>
        /// _iconsOffset is the icons_holder position and turns reel-entity coordinates into scene
        /// coordinates. _iconsCenterOffset moves a point from a cell's origin to its centre.
        /// _manOffset is the drop placeholder's position inside icon 15.
        /// </summary>
        private Vector2D _iconsOffset;
        private Vector2D _iconsCenterOffset;
        private Vector2D _manOffset;
        private GameComponent _slotScene;
        private GameComponent _sounds;
        private Components.ControlNode _flyItem;
        private Components.ControlNode _boomObject;
        private Components.ControlNode _glowBg;
        private Evtero.Entities.Index _positionIndex;
        private Evtero.Entities.Index _drawIdx;
        /// <summary>
        /// All four durations are in milliseconds and are read once in Initialize from the scene's
        /// actions.
        /// </summary>
        private int _cloningAnimIconDuration;
        private int _drop0Duration;
        private int _drop1Duration;
        private int _finalManDuration;
        private AbstractCheatArea _cheatArea;
        private Components.ControlNode _bgSound;
        private Components.ControlNode _throwIconSound;
        private Components.ControlNode _transferIconSound;
        private Components.ControlNode _fsBgSound;
        /// <summary>
        /// This token source is shared from Load. After every await, the show reads its token again
        /// and stops quietly if cancellation was requested.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private MagicShowActionPlanBuilder _actionPlanBuilder;
        private ActionActivator _actionActivator;
        #endregion

        #region Properties inherited from interfaces
        public AbstractIntervalAction Animation
        {
            get
            {
                return this._currentAnimation;
            }
        }
        #endregion

        #region Properties
        public SpinResponse Respin { get; private set; }
        #endregion

        #region Methods
        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            // The machine is stored as well as returned, because Subscribe, Run, GetRowIndex and
            // the recovery handler all read _stateMachine.
            return this._stateMachine = this.MachineEnvironment.GetGameStateMachine<MagicShowGameStateMachine<SpinResponse>>();
        }

        public override void Load(LoadContext context)
        {
            this._sounds = context.SoundsScene;
            this._slotScene = context.Scene;
            this._gameSession = context.GameSession;
            this._gameEnvironment = context.GameEnvironment;
            this._reelsGame = context.ReelsGame;
            this._cancellationTokenSource = context.CancellationTokenSource;
            // The requestor is created here but only gets the bet manager in Initialize, so respin
            // requests need both steps first.
            this._respinRequestor = new MagicShowRespinRequestor(
                context.PluginFeatures,
                context.RequestFacade,
                context.GameService,
                context.GameInfo,
                context.GameEnvironment.ResponseConverter,
                this._cancellationTokenSource);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            this._stateMachine.RespinRecovery.Entered += this.RespinRecoveryOnParamedEntered;
        }

        public override void Unsubscribe()
        {
            // Unsubscribe can run before the state machine was ever fetched, so the handler is
            // removed only when there is a machine to remove it from.
            if (this._stateMachine != null)
            {
                this._stateMachine.RespinRecovery.Entered -= this.RespinRecoveryOnParamedEntered;
            }

            base.Unsubscribe();
        }

#pragma warning disable S3776 // Cognitive Complexity of methods should not be too high
        public override void Initialize()
#pragma warning restore S3776 // Cognitive Complexity of methods should not be too high
        {
            this._cheatArea = this.MachineEnvironment.CheatArea;
            this._respinRequestor.Initialize(this.MachineEnvironment.BetManager);
            this._utils = MagicShowUtils.Create();
            this._currentAnimation = new WaitAction();
            this._currentAnimation.Beginning += this.CurrentAnimationOnBeginning;
            this._iconModel = this._gameEnvironment.IconModel;
            this._reelEngine = this._reelsGame.ReelEngine;
            // Icon 15 is the one thrown from. Its placeholder position and its drop_0, drop_2 and
            // final_anim actions give the offset and durations the show waits on. Note that
            // _drop1Duration is read from drop_2.
            var manIcon = this._iconModel.Icon(15) as Components.ControlNode;
            this._manOffset = manIcon.BfSearch<Components.ControlNode>("drop_man_placeholder").TransformModel.Position;
            this._drop0Duration = (int)((AbstractIntervalAction)manIcon.Actions["drop_0"]).DurationInMilliseconds;
            this._drop1Duration = (int)((AbstractIntervalAction)manIcon.Actions["drop_2"]).DurationInMilliseconds;
            this._finalManDuration = (int)((AbstractIntervalAction)manIcon.Actions["final_anim"]).DurationInMilliseconds;

            var clonedIcon = this._iconModel.Icon(3) as Components.ControlNode;
            // Icon 3's action under the empty key sets the length of the opening step;
            // StartCloningAnimation plays the animation with that same empty name.
            this._cloningAnimIconDuration = (int)(clonedIcon.Actions[string.Empty] as AbstractIntervalAction).DurationInMilliseconds;

            var iconsHolder = this._slotScene.BfSearch<Components.ControlNode>("icons_holder");
            this._iconsOffset = iconsHolder.TransformModel.Position;
            this._flyItem = this._slotScene.BfSearch<Components.ControlNode>("fly_object");
            this._boomObject = this._slotScene.BfSearch<Components.ControlNode>("final_boom");

            var offset = iconsHolder.BfSearch<Components.ControlNode>("slot_start").BoundingRect.Size();
            // Half the slot_start size aims each throw at the middle of a cell. For example, a 200
            // by 180 cell gives an offset of (100, 90).
            this._iconsCenterOffset = new Vector2D(offset.Width * 0.5f, offset.Height * 0.5f);

            this._glowBg = this._slotScene.BfSearch<Components.ControlNode>("glow_bg");
            // These component indices are the keys that Get and Set use for entity position and
            // drawn icon throughout the show.
            this._positionIndex = this._reelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.Position);
            this._drawIdx = this._reelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex);

            this._bgSound = this._sounds.BfSearch<Components.ControlNode>("mgsh_bg_sound");
            this._throwIconSound = this._sounds.BfSearch<Components.ControlNode>("throw_icon_sound");
            this._transferIconSound = this._sounds.BfSearch<Components.ControlNode>("icon_transf");
            this._fsBgSound = this._sounds.BfSearch<Components.ControlNode>("fs_sound");

            this._actionPlanBuilder = this._gameEnvironment.GetActionPlanBuilder<MagicShowActionPlanBuilder>();
            // The activator runs action sequences on the scene's frame pulse. Run and recovery
            // both assign its Action before Start, so the later assignment replaces the earlier
            // one.
            this._actionActivator = new ActionActivator(this._slotScene.Game.FramePulse, null);
        }

        private void PlaySound(Components.ControlNode sceneObject)
        {
            // Posting default first returns the node to its start state, so "on" takes effect even
            // when the sound was already in that state.
            sceneObject.PostStateMachineEvent("default");
            sceneObject.PostStateMachineEvent("on");
        }

        private void StopSound(Components.ControlNode sceneObject)
        {
            sceneObject.PostStateMachineEvent("default");
        }

        /// <summary>
        /// The show is an async void handler fired by the WaitAction's Beginning event, and it
        /// catches only cancellation exceptions. It plays the intro on the column-2 cell, then one
        /// throw per cloning position, then icon 15's final animation and the praise. After that it
        /// restores the cell, the cheat area and the sounds, and finally applies the respin's win.
        /// </summary>
        private async void CurrentAnimationOnBeginning()
        {
            try
            {
                var token = this._cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // While Skip is false, the surrounding sequence waits on this action.
                this._currentAnimation.Skip = false;

                this.PlaySound(this._bgSound);

                this.EnableCheatArea(false);

                // The free-spin background sound is paused only if it was in the "on" state, and
                // this flag turns it back on at the end.
                var isStoppedFsBgSound = false;
                if (this._fsBgSound.GetActiveStateId() == "on")
                {
                    isStoppedFsBgSound = true;
                    this._fsBgSound.PostStateMachineEvent("default");
                }

                this.MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win());

                // The column is always 2; the row is the first one in the stopped view showing
                // icon 15 or 3.
                var manEntity = this._reelEngine.GetStopedEntity(2, this.GetRowIndex());

                if (manEntity == null)
                {
                    // With nothing to throw from, Skip is set at once so the sequence moves on
                    // without a show.
                    this._currentAnimation.Skip = true;
                    return;
                }

                await this.StartCloningAnimation();
                token = this._cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // After the intro, the thrower's cell is redrawn as icon 15 for the throws.
                manEntity.Set(this._drawIdx, 15);

                var manPosition = manEntity.Get<Vector2D>(this._positionIndex);
                // Each pass plays drop_0 and waits it out, then starts drop_2 while the fly item
                // travels. On landing it blanks the target, bursts, returns the man to static_anim
                // and finally draws the cloned icon.
                for (var i = 0; i < this._cloningPositions.Count; i++)
                {
                    var iconInfo = this._cloningPositions[i];

                    // The fly item restarts at the thrower on every pass, so startPosition read
                    // below is always that same point.
                    this.SetPosition(this._flyItem, manPosition);

                    this._reelEngine.StopAnimation(manEntity, "static_anim");
                    this._reelEngine.StartAnimation(manEntity, "drop_0", null);

                    var clonedEntity = this._reelEngine.GetStopedEntity(iconInfo.Item1, iconInfo.Item2);
                    token = this._cancellationTokenSource.Token;
                    if (clonedEntity == null || token.IsCancellationRequested)
                    {
                        return;
                    }

                    var clonedPosition = clonedEntity.Get<Vector2D>(this._positionIndex);

                    var endPosition = clonedPosition + this._iconsOffset + this._iconsCenterOffset;
                    var startPosition = this._flyItem.TransformModel.Position;
                    // The control point sits halfway across at scene y 0, which bends the curve
                    // toward y 0. For example, a start x of 400 and an end x of 800 put it at
                    // (600, 0).
                    var middlePosition = new Vector2D((startPosition.X + endPosition.X) * 0.5f, 0f);

                    await GameTimer.Wait(this._drop0Duration, token: this._cancellationTokenSource.Token);
                    token = this._cancellationTokenSource.Token;
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // This timer is started before the flight so drop_2's length runs alongside
                    // the throw and does not follow it.
                    var manAnimation = GameTimer.Wait(this._drop1Duration, token: this._cancellationTokenSource.Token);

                    this._reelEngine.StopAnimation(manEntity, "drop_0");
                    this._reelEngine.StartAnimation(manEntity, "drop_2", null);
                    this.PlaySound(this._throwIconSound);

                    // The fly state's own duration doubles as the flight time handed to the Bezier
                    // move.
                    var skinDuration = this.SetFlyItemSkin(iconInfo.Item1, iconInfo.Item3);

                    await this._flyItem.QuadraticBezierMoveAsync(
                        skinDuration,
                        startPosition,
                        middlePosition,
                        endPosition);
                    token = this._cancellationTokenSource.Token;
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // The target cell's drawn index is -1 from landing until the burst has run; it
                    // is then set to the cloned icon.
                    clonedEntity.Set(this._drawIdx, -1);

                    this._flyItem.PostStateMachineEvent("default");

                    // The burst is not awaited here, so it plays while the rest of drop_2
                    // finishes.
                    var boomAnimationTask = this.BoomAnimation(endPosition, iconInfo.Item3);

                    await manAnimation;
                    token = this._cancellationTokenSource.Token;
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    this._reelEngine.StopAnimation(manEntity, "drop_2");
                    this._reelEngine.StartAnimation(manEntity, "static_anim", null);

                    await boomAnimationTask;
                    token = this._cancellationTokenSource.Token;
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    clonedEntity.Set(this._drawIdx, iconInfo.Item3);
                }

                token = this._cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                {
                    return;
                }

                this._reelEngine.StopAnimation(manEntity, "static_anim");

                this._reelEngine.StartAnimation(manEntity, "final_anim", null);
                // This wait takes no token; cancellation is checked just after it instead.
                await GameTimer.Wait(this._finalManDuration);
                token = this._cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                {
                    return;
                }

                this._reelEngine.StopAnimation(manEntity, "final_anim");

                // Clearing here lets recovery and the next Run start from an empty list.
                this._cloningPositions.Clear();

                await this.PlayApplauseAnimation();
                token = this._cancellationTokenSource.Token;
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // The thrower's cell ends drawn as icon 3, the same icon the intro set.
                manEntity.Set(this._drawIdx, 3);

                this.EnableCheatArea(true);

                this.StopSound(this._bgSound);
                if (isStoppedFsBgSound)
                {
                    this._fsBgSound.PostStateMachineEvent("on");
                }

                // The show is over: the footer hears the spin's stop again, and a later spin clones only where it shows the
                // cloning icon.
                this._utils.IsRunCloning = false;
                this._currentAnimation.Skip = true;

                // With no respin there is no win to apply, so only the saved recovery respin is
                // cleared.
                if (this.Respin == null)
                {
                    this._utils.ResetRecoveryReSpin();
                    return;
                }

                // This message is sent only outside recovery. It reports server balance plus the
                // respin win, whereas Run had reported server balance minus it while the show
                // played.
                if (this._utils.RecoveryReSpin == null)
                {
                    Slots.Common.API.Model.Machine.UserStausEventModel.Aggregator.SendMessageAsync(new Slots.Common.API.Model.Machine.UserStatusMessage((double)(this._gameSession.ServerBalance.Balance + this.Respin.WinAmount)));
                }

                // Overwriting the stopped response's win lets code that reads Stop later see the
                // respin's win instead.
                this._stateMachine.Stop.CurrentResponse.WinAmount = this.Respin.WinAmount;
                this.MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(this.Respin.WinAmount));

                this._utils.ResetRecoveryReSpin();
            }
            catch (TaskCanceledException)
            {
                // ignore
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
        }

        private Task PlayApplauseAnimation()
        {
            // The returned task is the event's own, so the show resumes only when whatever handles
            // ShowPraiseEvent completes it.
            var showPraiseEvent = new PraiseEvents.ShowPraiseEvent();
            this.MachineEnvironment.EventAggregator.SendMessageAsync(showPraiseEvent);

            return showPraiseEvent.Task;
        }

        private async Task StartCloningAnimation()
        {
            // Finds the same column-2 cell as the caller. It draws that cell as icon 3, plays the
            // empty-named animation and shows the glow for icon 3's animation length, then stops
            // both.
            var entity = this._reelEngine.GetStopedEntity(2, this.GetRowIndex());
            if (entity == null)
            {
                return;
            }

            entity.Set(this._drawIdx, 3);
            this._reelEngine.StartAnimation(entity, string.Empty, null);
            this._glowBg.PostStateMachineEvent("show");

            await GameTimer.Wait(this._cloningAnimIconDuration);
            var token = this._cancellationTokenSource.Token;
            if (token.IsCancellationRequested)
            {
                return;
            }

            this._reelEngine.StopAnimation(entity, string.Empty);
            this._glowBg.PostStateMachineEvent("default");
        }

        /// <summary>
        /// Scans column 2 of the stopped view top-down for icon 15 or 3, and falls back to row 0
        /// when neither is present. For example, a column of [7, 3, 9] gives 1.
        /// </summary>
        private int GetRowIndex()
        {
            var index = 0;

            var currentSpin = this._stateMachine.Stop.CurrentResponse;
            var iconIndexes = currentSpin.ViewReels[2];

            for (var i = 0; i < iconIndexes.Count; i++)
            {
                if (iconIndexes[i] != 15 && iconIndexes[i] != 3)
                {
                    continue;
                }

                index = i;
                break;
            }

            return index;
        }

        /// <summary>
        /// A null answer clears the cloning flag. Positions are recomputed only when
        /// IsNeedRunCloning agrees; otherwise the list stays as Run left it, empty, and the show's
        /// loop makes no throws.
        /// </summary>
        public async Task RespinRequest()
        {
            var response = await this._respinRequestor.DoRespinRequest();
            this.Respin = response;
            if (response == null)
            {
                this._utils.IsRunCloning = false;
                return;
            }

            if (MagicShowUtils.IsNeedRunCloning(response))
            {
                this.UpdateCloningPositions(response);
            }
        }

        public void UpdateCloningPositions(SpinResponse response = null)
        {
            // With no argument the saved recovery respin is used, so at least one of the two must
            // be non-null or reading ViewReels throws.
            this.Respin = response ?? this._utils.RecoveryReSpin;
            this._cloningPositions = this._respinRequestor
                                         .GetCloningPotitions(this.Respin.ViewReels, this._stateMachine.Stop.CurrentResponse.ViewReels);
        }

        private void SetPosition(Components.ControlNode item, Vector2D position)
        {
            // Places an item at the placeholder inside icon 15 at the given reel position, in
            // scene coordinates.
            item.TransformModel.Position = position + this._iconsOffset + this._manOffset;
        }

        private async Task BoomAnimation(Vector2D position, int index)
        {
            // The burst is positioned at the landing point. It is awaited for only 70 percent of
            // its state length, so for example 1000 ms waits 700 ms and the next step overlaps its
            // tail.
            this.PlaySound(this._transferIconSound);

            this._boomObject.TransformModel.Position = position;

            var iconIndex = GetFlyItemIndex(index);
            var boomAnimation = string.Format(BoomPattern, iconIndex);

            this._boomObject.PostStateMachineEvent("default");

            var duration = (int)(this._boomObject.FindStateDuration(boomAnimation) * 0.7f);
            this._boomObject.PostStateMachineEvent(boomAnimation);

            await GameTimer.Wait(duration);
        }

        /// <summary>
        /// Picks and starts the fly item's state for the icon being thrown and returns that state's
        /// length. A "_flip" suffix is added for columns right of the thrower, except for the
        /// fallback index 0. For example, column 4 with icon 2 plays "fly_3_flip" when 3 is listed.
        /// </summary>
        private int SetFlyItemSkin(int columnIndex, int iconIndex)
        {
            var flyItemIndex = GetFlyItemIndex(iconIndex);

            var flyIconAnimation = string.Format(FlyPattern, flyItemIndex);
            if (columnIndex > 2 && flyItemIndex > 0)
            {
                flyIconAnimation += "_flip";
            }

            var duration = (int)this._flyItem.FindStateDuration(flyIconAnimation);

            this._flyItem.PostStateMachineEvent("default");

            this._flyItem.PostStateMachineEvent(flyIconAnimation);

            return duration;
        }

        private static int GetFlyItemIndex(int iconIndex)
        {
            // Fly and burst skins are numbered one above the icon index, and any icon without its
            // own skin falls back to 0.
            var index = iconIndex + 1;
            if (!MagicShowConstants.FLY_ITEM_INDEXES.Contains(index))
            {
                index = 0;
            }

            return index;
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // Both early exits return before AddRef, so the caller's awaiter is not held.
            if (!this._utils.IsRunCloning)
            {
                return;
            }

            var currentResponse = this._stateMachine.Stop.CurrentResponse;
            if (currentResponse == null || currentResponse.WinLines == null || currentResponse.WinLines.Count <= 0)
            {
                this._utils.IsRunCloning = false;
                return;
            }

            // This reference is released by the sequence's Done event, which keeps the caller
            // waiting until the whole show has run.
            awaiter.AddRef();

            // PopupIsOpened is sent now and again as the sequence's first step.
            this.MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.PopupIsOpened());

            this.EnableCheatArea(false);

            this._cloningPositions.Clear();

            // Plays the stopped spin's win lines, not the respin's.
            var plan = this._actionPlanBuilder.BuildCustomLinesAnimation(currentResponse.WinLines, currentResponse.ViewReels);
            // The show starts once the respin's answer is in: it clones from it.
            var respinAnswered = new WaitAction();

            List<AbstractIntervalAction> items = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() =>
                {
                    this.MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
                }),
                this._utils.TwinkAction,
                plan,
                ActionPlans.Line.ClearLines(this._gameEnvironment.LineRenderObject),
                new FuncIntervalAction(async () =>
                {
                    if (this._cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    await this.RespinRequest();
                    respinAnswered.Skip = true;

                    if (this._cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    if (this.Respin == null)
                    {
                        return;
                    }

                    // While the show plays, the displayed balance is the server balance minus the
                    // respin win; the show adds it back at the end.
                    Slots.Common.API.Model.Machine.UserStausEventModel.Aggregator.SendMessageAsync(new Slots.Common.API.Model.Machine.UserStatusMessage((double)(this._gameSession.ServerBalance.Balance - this.Respin.WinAmount)));

                    if (this._cloningPositions.Count > 0)
                    {
                        // When cloning will happen, one free spin is used up. If the count is then
                        // 0, the respin win is added to the free-spin total. For example, a count
                        // of 1 becomes 0 and FreeSpinsAmount grows by WinAmount.
                        if (currentResponse.FreeSpins.Count > 0)
                        {
                            currentResponse.FreeSpins.Count--;
                        }

                        if (currentResponse.FreeSpins.Count == 0)
                        {
                            currentResponse.FreeSpinsAmount += this.Respin.WinAmount;
                        }
                    }
                }),
                respinAnswered,
                this._currentAnimation
            };

            // On the last free spin, a bonus, a scatter or the start of free spins, the sequence
            // ends without sending PopupIsClosed.
            var stopCondition = currentResponse.FreeSpins.Count == 1 || currentResponse.IsBonus || currentResponse.IsScatter || currentResponse.FreeSpins.IsBegin;
            if (!stopCondition)
            {
                items.Add(new FuncIntervalAction(() =>
                {
                    this.MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
                }));
            }

            var allAnimation = new SequenceInterval(items);

            allAnimation.Done += awaiter.Release;

            this._actionActivator.Action = allAnimation;
            this._actionActivator.Start();
        }

        /// <summary>
        /// On recovery the show runs from the saved respin, then the popup closes, and then one of
        /// two endings follows.
        /// </summary>
        private void RespinRecoveryOnParamedEntered()
        {
            this.MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();

            // The saved respin is the restored game's last spin, which shows the magician.
            this._utils.SetRecoveryReSpin(this._stateMachine.RespinRecovery.CurrentResponse);
            this.UpdateCloningPositions();

            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>
            {
                this.Animation,
                new FuncIntervalAction(() =>
                {
                    this.MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
                })
            };

            // With no free spins in the restored game, the state machine resumes after the show.
            // The respin's regular line animation becomes the action of the MagicShowRespinToIdle
            // state.
            if (this._stateMachine.InitGame.CurrentResponse.TotalFreeSpins == 0)
            {
                actions.Add(new FuncIntervalAction(() =>
                {
                    this._stateMachine.Resume();
                }));

                var plan = this._actionPlanBuilder.BuildRegularLineAnimation(
                    this.Respin.WinLines,
                    this.Respin.ViewReels,
                    this._reelsGame.GameConfig.RegularSpinConfig,
                    this._gameEnvironment.RegularSpinSoundModel);
                this.StartRestoreActions(actions);
                this._stateMachine.MagicShowRespinToIdle.Action = plan;
                return;
            }

            // With free spins, the respin's lines play and are cleared inside this sequence before
            // the state machine resumes.
            actions.Add(this._actionPlanBuilder.BuildCustomLinesAnimation(this.Respin.WinLines, this.Respin.ViewReels));
            actions.Add(ActionPlans.Line.ClearLines(this._gameEnvironment.LineRenderObject));
            actions.Add(new FuncIntervalAction(() =>
            {
                this._stateMachine.Resume();
            }));

            this.StartRestoreActions(actions);
        }

        private void StartRestoreActions(List<AbstractIntervalAction> actions)
        {
            // Wraps the steps in one sequence and hands it to the shared activator, replacing any
            // action it held.
            var restoreAnimation = new SequenceInterval(actions);
            this._actionActivator.Action = restoreAnimation;
            this._actionActivator.Start();
        }

        private void EnableCheatArea(bool enable)
        {
            // Both flags move together, so the cheat area is fully off for the show and fully back
            // on after it.
            this._cheatArea.IsTouchable = enable;
            this._cheatArea.Active = enable;
        }
        #endregion
    }
}
