/*
 * Drives the respin and free-spin visuals for a multi-engine slot. Initialize builds the action
 * launcher, looks up sounds, scene nodes and the draw index, creates the slot switcher and plugs
 * the free-spins intro into the ScatterToFreeSpin transition. The overrides supply the intervals
 * the base component plays for line wins, scatters, reel stops and respin phases. Run compares the
 * previous and current respin counts to pick a start, retrigger or end sequence and plays it
 * through the launcher. The launcher is paused while the game scene is inactive, and Run holds a
 * reference on the awaiter until the chosen sequence finishes.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.RespinsSlot;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Slot.Slot137.Respins;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Index = Evtero.Entities.Index;
namespace ZALVETIA.Machines.Slot.Slot.Slot137.Animations
{
    internal class Slot137FreeSpinsAnimationComponent<TStateMachine> : MultiEngineRespinFreeSpinAnimationComponent<TStateMachine>, IRunnerComponent where TStateMachine : RespinsStateMachine<SpinResponse>
    {
        /// <summary>
        /// Added to the response's respin count wherever the counter panel is set from a response,
        /// so with 3 respins left the panel is given 2; the start and retrigger paths in Run pass
        /// the raw count instead.
        /// </summary>
        protected virtual int ReSpinCountCorrection
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// True only on the first respin response: previous 0 and current 3 counts as a start.
        /// </summary>
        protected virtual bool IsRespinsStart
        {
            get
            {
                return base.PreviousResponse.ReSpinCount == 0 && base.CurrentResponse.ReSpinCount > 0;
            }
        }

        /// <summary>
        /// Also true when the count stays the same, so previous 2 and current 2 is a retrigger
        /// while previous 2 and current 1 is neither; it is true on a start as well.
        /// </summary>
        protected virtual bool IsRespinsRetrigger
        {
            get
            {
                return base.CurrentResponse.ReSpinCount > 0 && base.CurrentResponse.ReSpinCount >= base.PreviousResponse.ReSpinCount;
            }
        }

        /// <summary>
        /// Previous 1 and current 0 is an end; two responses that both have zero respins match none
        /// of the three checks.
        /// </summary>
        protected virtual bool IsRespinsEnd
        {
            get
            {
                return base.PreviousResponse.ReSpinCount > 0 && base.CurrentResponse.ReSpinCount == 0;
            }
        }

        /// <summary>
        /// Mode the switcher returns to after respins; by default the configured regular mode.
        /// </summary>
        protected virtual int SlotModeAfterRespins
        {
            get
            {
                return this.SlotConfig.RegularSlotMode;
            }
        }

        /// <summary>
        /// Only stores the collaborators; the launcher, scene lookups and switcher are created in
        /// Initialize, and the two engine indices are used only by the slot switcher.
        /// </summary>
        public Slot137FreeSpinsAnimationComponent(ISlot137AnimReelEngine animReelEngine, ILandingAnimator[] landingAnimators, ISlot137Config slotConfig, IRespinHelper respinHelper, ISlot137RespinCounterPanel counterPanel, ISlot137RespinSoundsProvider respinSoundsProvider, int animEngineIndex, int regularEngineIndex)
        {
            _animReelEngine = animReelEngine;
            LandingAnimators = landingAnimators;
            SlotConfig = slotConfig;
            RespinHelper = respinHelper;
            CounterPanel = counterPanel;
            RespinSoundsProvider = respinSoundsProvider;
            AnimEngineIndex = animEngineIndex;
            RegularEngineIndex = regularEngineIndex;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The launcher runs on the game's frame pulse and plays every sequence started from
            // Run, so those sequences advance only while it is not paused.
            ActionLauncher = new ActionLauncher(base.MachineEnvironment.Game.FramePulse);
            // Resolved once here and used by SetRespinViewReels to write icon indices into stopped
            // reel entities.
            DrawIndex = base.MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            AnticipationSound = MachineEnvironment.SoundsScene.FindById<AbstractNode>("anticipationStart").ToSoundWrapper();
            // When this lookup yields null, GetFreeSpinsDelayAnimation returns a zero-length
            // action.
            FreeSpinsStartAnimation = MachineEnvironment.SlotScene.FindById<ControlNode>("fs_moonfall_transition");
            SlotSwitcher = this.CreateSlotSwitcher();
            // The transition builds its animation lazily from the current and previous responses
            // by calling GetFreeSpinsDelayAnimation.
            base.RespinsStateMachine.ScatterToFreeSpin.SetLazyAnimation<ScatterToFreeSpin<SpinResponse>>(new Func<SpinResponse, SpinResponse, AbstractIntervalAction>(this.GetFreeSpinsDelayAnimation));
        }

        /// <summary>
        /// Builds the switcher from the reel engines, counter panel, slot scene, both engine
        /// indices and config, and initializes it before returning; subclasses can override this to
        /// supply another switcher.
        /// </summary>
        protected virtual IActionSlotSwitcher CreateSlotSwitcher()
        {
            Slot137SlotSwitcher slot137SlotSwitcher = new Slot137SlotSwitcher(this._reelEngines, this.CounterPanel, MachineEnvironment.SlotScene, this.AnimEngineIndex, this.RegularEngineIndex, SlotConfig);
            slot137SlotSwitcher.Initialize();
            return slot137SlotSwitcher;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            // Lets the launcher pause along with the game scene; Unsubscribe removes the handler
            // before the base unsubscribes.
            this.MachineEnvironment.GameScene.ActiveChanged += OnActiveChanged;
        }

        public override void Unsubscribe()
        {
            this.MachineEnvironment.GameScene.ActiveChanged -= this.OnActiveChanged;
            base.Unsubscribe();
        }

        private void OnActiveChanged(GameComponent pulser)
        {
            // Does nothing until Initialize has created the launcher; an inactive scene pauses all
            // launcher sequences and reactivation resumes them.
            if (this.ActionLauncher != null)
            {
                this.ActionLauncher.Pause = !pulser.Active;
            }
        }

        protected virtual AbstractIntervalAction GetFreeSpinsDelayAnimation(SpinResponse current, SpinResponse previous)
        {
            if (this.FreeSpinsStartAnimation == null)
            {
                return new EmptyIntervalAction(0);
            }
            // Posts the "default" event to the node's state machine first, then plays its "show"
            // animation.
            return new SequenceInterval(new AbstractIntervalAction[]
            {
                new FuncIntervalAction(delegate ()
                {
                    this.FreeSpinsStartAnimation.PostStateMachineEvent("default");
                }, true),
                this.FreeSpinsStartAnimation.GetAnimation("show")
            });
        }

        protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            // Line wins play first, then the anim reel engine's disable action runs, in series.
            return new SeriesAction(new AbstractIntervalAction[]
            {
                new FreeSpinLineAction(this.MachineEnvironment.ReelEngine, response.WinLines, this.MachineEnvironment.LineModel, this.MachineEnvironment.LineRenderObject, spinConfig, this.MachineEnvironment.FreeSpinSoundModel.GetWinSound()),
                this._animReelEngine.DisableAnimEngine
            });
        }

        protected override AbstractIntervalAction CreateScatterAnimation(SpinResponse response)
        {
            // Scatter wins use the regular spin config and regular sound model even in this
            // free-spin component, and pass the indices of every configured scatter icon; the anim
            // engine is disabled once the scatter action finishes.
            return new SeriesAction(new AbstractIntervalAction[]
            {
                new ScatterLineAction(this.MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines, this.MachineEnvironment.LineModel, this.MachineEnvironment.LineRenderObject, this.GetRegularSpinConfig(), "repeated", this.GetRegularSoundModel().GetWinSound(), this.GetRegularSoundModel().GetStartSpinSound(), this.MachineEnvironment.SlotParams.ScatterIcons.Select(delegate (IconDescr icon)
                {
                    return icon.IconIndex;
                }).ToList<int>()),
                this._animReelEngine.DisableAnimEngine
            });
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // Landing animators are fed the Stop state's response before any per-engine stop
            // action is built.
            BaseLandingAnimator.ProcessResponse(base.GameStateMachine.Stop, this.LandingAnimators);
            Func<int, AbstractIntervalAction> action = delegate (int i)
            {
                // For engine i this uses that engine's own reel engine, sub view reels, free-spin
                // config, anticipation config and anticipator, while the sound model, landing
                // animators and anticipation sound are shared by all engines.
                return new SequentialAnticipatedSlotStopActionWithLandingAnimation(i, this._reelEngines[i], this._responseHolder.SubViewReels[i], this._gameConfigs[i].FreeSpinConfig, this._gameConfigs[i].AnticipationConfig, soundModel, this.MachineEnvironment.AnticipatorActivator[i], this.LandingAnimators, true, this.AnticipationSound);
            };
            // The per-engine stop actions are combined into one action that runs across all
            // engines in parallel.
            return MultiEngineUtils.CreateActicipationAllEnginesParallelAction(this._reelEngines, this._gameConfigs, action);
        }

        protected override AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current)
        {
            // Both messages are sent when the recovery action is built, not when it plays.
            this.MachineEnvironment.EventAggregator.SendMessage<Events.SlotEvents.PopupIsOpened>(null);
            this.MachineEnvironment.EventAggregator.SendMessage<Events.RespinEvents.Start>(null);
            // Switching to respin mode, setting the counter and restoring the panel run in
            // parallel; the counter gets the corrected count, so 4 remaining respins are shown as
            // 3.
            return new ParallelInterval(new AbstractIntervalAction[]
            {
                this.SlotSwitcher.GetSwitchAction(this.GetRespinSlotMode()),
                new FuncIntervalAction(delegate ()
                {
                    ((IRespinCounterPanel)this.CounterPanel).ManualUpdate(current.ReSpinCount + this.ReSpinCountCorrection);
                }, true),
                this.GetPanelRecoveryAction()
            });
        }

        protected virtual AbstractIntervalAction GetPanelRecoveryAction()
        {
            return this.CounterPanel.GetRecoveryAction();
        }

        protected override AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current)
        {
            // The panel is updated immediately with the corrected count, before the start-spin
            // animation built from the free-spin config is returned.
            this.CounterPanel.ManualUpdate(current.ReSpinCount + this.ReSpinCountCorrection, true);
            return this.CreateStartSpinAnimation(base.MachineEnvironment.GameConfig.FreeSpinConfig);
        }

        protected override AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
        {
            return this.CreateStartSpinAnimation(base.MachineEnvironment.GameConfig.FreeSpinConfig);
        }

        protected override AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current)
        {
            // Adds no delay on this transition; the end sequence is played by StopRespinsAsync
            // from Run.
            return new EmptyIntervalAction(0);
        }

        /// <summary>
        /// Writes the response's symbols into the respin engines and shows their holders before
        /// anything animates, then switches to respin mode, shows the counter with the raw count
        /// and waits the configured update delay, awaiting each step through the launcher.
        /// </summary>
        protected virtual async Task StartRespinsAsync(int count)
        {
            this.SetRespinViewReels();
            this.MachineEnvironment.EventAggregator.SendMessage<Events.RespinEvents.Start>(null);
            this.RespinSoundsProvider.PlayRespinStartSound();
            this.SetRespinHolderVisible();
            int respinMode = this.GetRespinSlotMode();
            await this.ActionLauncher.StartActionAsync(this.SlotSwitcher.GetSwitchAction(respinMode));
            await this.ActionLauncher.StartActionAsync(this.CounterPanel.GetShowAction(count));
            await this.ActionLauncher.StartActionAsync(new EmptyIntervalAction(this.SlotConfig.RespinCounterUpdateDelay));
        }

        /// <summary>
        /// Sends the end message and starts the end sound, plays the final animation, switches to
        /// SlotModeAfterRespins and only then reports the popup as closed.
        /// </summary>
        protected virtual async Task StopRespinsAsync()
        {
            this.MachineEnvironment.EventAggregator.SendMessage<Events.RespinEvents.End>(null);
            this.RespinSoundsProvider.PlayRespinEndSound();
            await this.ActionLauncher.StartActionAsync(this.GetRespinsFinalAnimation());
            await this.ActionLauncher.StartActionAsync(this.SlotSwitcher.GetSwitchAction(this.SlotModeAfterRespins));
            this.MachineEnvironment.EventAggregator.SendMessage<Events.SlotEvents.PopupIsClosed>(null);
        }

        protected Task RetriggerRespins(int count)
        {
            // Updates the counter with the count as given; Run passes the current respin count
            // unchanged.
            return this.ActionLauncher.StartActionAsync(this.CounterPanel.GetManualUpdateAction(count, true));
        }

        protected virtual AbstractIntervalAction GetRespinsFinalAnimation()
        {
            // The moon animation, final sound, optional jackpot sound and counter completion play
            // together; when IsMegaJackpotWin is false a zero-length action takes the jackpot
            // sound's place.
            return new ParallelInterval(new AbstractIntervalAction[]
            {
                this.GetFinalMoonAnimation(),
                this.RespinSoundsProvider.GetPlayRespinFinalSoundAction(),
                this.IsMegaJackpotWin() ? this.RespinSoundsProvider.GetPlayJackpotWinSoundAction() : new EmptyIntervalAction(0),
                this.CounterPanel.GetCompleteAction()
            });
        }

        private bool IsMegaJackpotWin()
        {
            // Reads the response held by the Stop state; the cast expects that state to be a
            // ResponseState.
            ResponseState<SpinResponse> responseState = (ResponseState<SpinResponse>)base.GameStateMachine.Stop;
            List<ProgressiveState> list = responseState.CurrentResponse.ProgressiveStates as List<ProgressiveState>;
            // Only a ProgressiveStates value that is a List counts, so null or another collection
            // type gives false; one state with non-null checkpoints is enough for true.
            return list != null && list.Any((ProgressiveState x) => x.checkpoints != null);
        }

        public virtual AbstractIntervalAction GetFinalMoonAnimation()
        {
            // Only the first respin engine found is used: the first child of the element its
            // IconModel returns for index 43 supplies the "win" animation; with no respin engine a
            // zero-length action is returned.
            for (int i = 0; i < this._reelEngines.Count; i++)
            {
                if (this.RespinHelper.IsRespinEngine(i))
                {
                    GameComponent currentElement = this._reelEngines[i].IconModel.Icon(43, false, 0);
                    return currentElement.GetChildren()[0].GetAnimation("win");
                }
            }
            return new EmptyIntervalAction(0);
        }

        protected void SetRespinHolderVisible()
        {
            // Both render objects of each respin engine are made visible; other engines are left
            // as they are.
            MultiEngineMachineEnvironment multiEngineMachineEnvironment = (MultiEngineMachineEnvironment)this.MachineEnvironment;
            for (int i = 0; i < this._reelEngines.Count; i++)
            {
                if (this.RespinHelper.IsRespinEngine(i))
                {
                    IReelsIconsObject renderObject = multiEngineMachineEnvironment.MultiIconRenderObjects[i];
                    IReelsIconsObject renderObject2 = multiEngineMachineEnvironment.MultiAnimIconRenderObjects[i];
                    renderObject.GameComponent.SetVisibility(true);
                    renderObject2.GameComponent.SetVisibility(true);
                }
            }
        }

        private void SetRespinViewReels()
        {
            // Takes the full view reels from the Stop state's current response; each respin
            // engine's reel mapping extracts its own sub-grid from them.
            List<List<int>> currentViewReels = ((ResponseState<SpinResponse>)base.GameStateMachine.Stop).CurrentResponse.ViewReels;
            MultiEngineMachineEnvironment multiEngineMachineEnvironment = (MultiEngineMachineEnvironment)MachineEnvironment;
            for (int i = 0; i < _reelEngines.Count; i++)
            {
                if (!RespinHelper.IsRespinEngine(i))
                {
                    continue;
                }
                ReelEngine reelEngine = _reelEngines[i];
                List<List<int>> list = multiEngineMachineEnvironment.MultiSlotParams.ReelMappings[i].ExtractSubViewReels(currentViewReels);
                for (int j = 0; j < list.Count; j++)
                {
                    for (int k = 0; k < list[j].Count; k++)
                    {
                        // Entry j, k of the sub-grid sets the draw index of the matching stopped
                        // entity; a null entity is skipped.
                        reelEngine.GetStopedEntity(j, k)?.Set(DrawIndex, list[j][k]);
                    }
                }
            }
        }

        protected virtual int GetRespinSlotMode()
        {
            // Mode the switcher enters for respins, used both on a fresh start and in recovery.
            return this.SlotConfig.RespinSlotMode;
        }

        public override void Dispose()
        {
            // The launcher exists only after Initialize, hence the null check.
            ActionLauncher?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Being async void, callers cannot await this method; AddRef and Release on the awaiter
        /// let them wait for the chosen sequence instead.
        /// </summary>
        public virtual async void Run(Awaiter<bool> awaiter)
        {
            awaiter.AddRef();
            // Start is tested before retrigger because IsRespinsRetrigger is also true on a start;
            // neither branch applies ReSpinCountCorrection.
            if (this.IsRespinsStart)
            {
                await this.StartRespinsAsync(base.CurrentResponse.ReSpinCount);
            }
            else if (this.IsRespinsRetrigger)
            {
                await this.RetriggerRespins(base.CurrentResponse.ReSpinCount);
            }
            else if (this.IsRespinsEnd)
            {
                await this.StopRespinsAsync();
            }
            awaiter.Release();
        }

        /// <summary>
        /// Supplies the DisableAnimEngine action that ends the line and scatter win sequences.
        /// </summary>
        private readonly ISlot137AnimReelEngine _animReelEngine;

        protected readonly ILandingAnimator[] LandingAnimators;

        protected readonly ISlot137Config SlotConfig;

        protected readonly IRespinHelper RespinHelper;

        protected readonly ISlot137RespinCounterPanel CounterPanel;

        protected readonly ISlot137RespinSoundsProvider RespinSoundsProvider;

        protected readonly int AnimEngineIndex;

        protected readonly int RegularEngineIndex;

        /// <summary>
        /// Created in Initialize through CreateSlotSwitcher and used for each mode switch in this
        /// component.
        /// </summary>
        protected IActionSlotSwitcher SlotSwitcher;

        protected ActionLauncher ActionLauncher;

        /// <summary>
        /// Passed to every per-engine stop action built in CreateSlotStopAction.
        /// </summary>
        protected ISoundPlayerWrapper AnticipationSound;

        protected ControlNode FreeSpinsStartAnimation;

        protected Index DrawIndex;

    }
}
