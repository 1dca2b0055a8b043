using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot119.FreeSpins
{
    /// <summary>
    /// The free spins' progressive of machine 119's family (153's). The switcher plays the regular spins' slot or, in
    /// free spins (from the start, a free spin, to their end), the free spins' slots. After a spin stops (a runner: the round waits), the
    /// progressive icons on each engine that is in play and collects for the progressive (the engines in the slots' pass
    /// order) fly as coins to their targets, one the icon fly delay after the other, each icon giving way to its fake; when
    /// the spin reaches the progress's end the next locked slot opens (the first from the first zone, else the second).
    /// The switcher darkens the slots not yet open, the counter shows the coins collected and the flights pause while the
    /// slot's scene is inactive. The machine gives its state helper, targets, switcher, flights and coins' callbacks.
    /// </summary>
    public abstract class Slot119ProgressiveComponent : SlotComponent, IRunnerComponent
    {
        protected readonly int[] _freeSpinsSlotsPassOrder;
        protected readonly int _freeSpinsProgressiveIconId;
        protected readonly int _freeSpinsProgressiveIconFakeId;
        protected readonly int _iconFlyDelay;

        protected Slot119ProgressiveStateHelper _progressiveStateHelper;
        protected Slot119FlyTargetProvider _flyTargetProvider;
        protected Slot119SlotSwitcher _slotSwitcher;
        protected Slot119AnimationActionsProvider _animationActionsProvider;
        protected Slot119SoundSwitcher _soundSwitcher;
        protected Slot119ProgressiveUpdater _progressiveUpdater;
        protected Slot119FlyObjectProvider _flyObjectProvider;
        private MultiEngineMachineEnvironment _multiEnvironment;
        private ActionActivator _flyActivator;

        protected Slot119ProgressiveComponent(int[] freeSpinsSlotsPassOrder, int freeSpinsProgressiveIconId, int freeSpinsProgressiveIconFakeId, int iconFlyDelay)
        {
            _freeSpinsSlotsPassOrder = freeSpinsSlotsPassOrder;
            _freeSpinsProgressiveIconId = freeSpinsProgressiveIconId;
            _freeSpinsProgressiveIconFakeId = freeSpinsProgressiveIconFakeId;
            _iconFlyDelay = iconFlyDelay;
        }

        public override void Initialize()
        {
            base.Initialize();
            _multiEnvironment = (MultiEngineMachineEnvironment)MachineEnvironment;
            var scene = MachineEnvironment.SlotScene;
            _progressiveStateHelper = CreateProgressiveStateHelper();
            _flyTargetProvider = CreateFlyTargetProvider();
            _slotSwitcher = CreateSlotSwitcher(_multiEnvironment.MultiReelEngines, _progressiveStateHelper);
            _animationActionsProvider = CreateAnimationActionsProvider(_multiEnvironment.MultiReelEngines);
            _animationActionsProvider.FlyStarted += OnCoinFlyStarted;
            _animationActionsProvider.FlyEnded += OnCoinFlyEnded;
            _soundSwitcher = new Slot119SoundSwitcher(MachineEnvironment.SoundsScene);
            _progressiveUpdater = new Slot119ProgressiveUpdater(scene.FindById<GameComponent>("progressive_counter_txt"));
            _flyObjectProvider = new Slot119FlyObjectProvider(LoadContext.ResourceFactory, scene, MachineEnvironment.SlotParams.SceneVersion);
            GameStateMachine.InitGame.ParamedEntered += OnGameStart;
            GameStateMachine.FreeSpin.ParamedEntered += OnFreeSpin;
            GameStateMachine.EndOfFreeSpins.ParamedEntered += OnEndOfFreeSpins;
            MachineEnvironment.SlotState.StartFreeSpins += OnFreeSpinsStart;
            MachineEnvironment.SlotState.StopFreeSpins += OnFreeSpinsEnd;
            scene.ActiveChanged += GameSceneActiveChanged;
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            _flyActivator?.Stop();
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnGameStart;
                GameStateMachine.FreeSpin.ParamedEntered -= OnFreeSpin;
                GameStateMachine.EndOfFreeSpins.ParamedEntered -= OnEndOfFreeSpins;
            }

            if (MachineEnvironment.SlotState != null)
            {
                MachineEnvironment.SlotState.StartFreeSpins -= OnFreeSpinsStart;
                MachineEnvironment.SlotState.StopFreeSpins -= OnFreeSpinsEnd;
            }

            base.Unsubscribe();
        }

        protected abstract Slot119ProgressiveStateHelper CreateProgressiveStateHelper();

        protected abstract Slot119FlyTargetProvider CreateFlyTargetProvider();

        protected abstract Slot119SlotSwitcher CreateSlotSwitcher(MultiReelEngines multiReelEngines, Slot119ProgressiveStateHelper stateHelper);

        protected abstract Slot119AnimationActionsProvider CreateAnimationActionsProvider(MultiReelEngines multiReelEngines);

        /// <summary>The flight of one coin from its icon (the icon fly delay times the coins before it) and its icon's substitution.</summary>
        protected abstract AbstractIntervalAction GetFlyAndSubstituteAction(IconIndex icon, int reelEngineIndex, GameComponent flyObject, Slot119FlyTarget flyTarget, Vector2D holderPosition, int delay);

        protected abstract void OnCoinFlyStarted(GameComponent flyObject, Slot119FlyTarget target);

        protected abstract void OnCoinFlyEnded(GameComponent flyObject, Slot119FlyTarget target);

        protected abstract void OnCoinsFlyStarted();

        protected abstract void OnCoinsFlyEnded();

        /// <summary>The targets and the counter from the start's progress, the slots darkened as its zone has them.</summary>
        protected virtual void OnGameStart(SpinResponse current, SpinResponse previous)
        {
            _slotSwitcher.SwitchSlots(current.FreeSpins.Count > 0);
            _flyTargetProvider.InitFreeFlyTargets(current);
            _progressiveUpdater.UpdateProgressiveCounter(_flyTargetProvider.GetInitialMoreToUnlockCount());
            _slotSwitcher.SwitchDarkening(current);
        }

        private void OnFreeSpin(SpinResponse current, SpinResponse previous)
        {
            _slotSwitcher.SwitchSlots(true);
        }

        private void OnEndOfFreeSpins(SpinResponse current, SpinResponse previous)
        {
            _slotSwitcher.SwitchSlots(false);
        }

        /// <summary>The free spins' first progress: the targets and the counter afresh, the slots darkened.</summary>
        protected virtual void OnFreeSpinsStart(SpinResponse current)
        {
            _flyTargetProvider.InitFreeFlyTargets(current);
            _progressiveUpdater.UpdateProgressiveCounter(_flyTargetProvider.GetInitialMoreToUnlockCount());
            _slotSwitcher.SwitchDarkening(current);
        }

        /// <summary>The free spins' end: no flight goes on.</summary>
        protected virtual void OnFreeSpinsEnd(SpinResponse current)
        {
            _flyActivator?.Stop();
        }

        /// <summary>The flights pause while the slot's scene is inactive.</summary>
        protected virtual void GameSceneActiveChanged(GameComponent obj)
        {
            if (_flyActivator != null && _flyActivator.Started)
            {
                _flyActivator.Pause = !obj.Active;
            }
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            var current = GameStateMachine.Stop.CurrentResponse;
            if (current == null)
            {
                return;
            }

            var flights = new List<AbstractIntervalAction>();
            var engines = _multiEnvironment.MultiReelEngines.ReelEngines;
            foreach (var engine in _freeSpinsSlotsPassOrder.Where(engine => engine < engines.Count))
            {
                if (!engines[engine].Active || !_progressiveStateHelper.IsProgressiveEngineActive(current, engine))
                {
                    continue;
                }

                var viewReels = _multiEnvironment.MultiResponseHolder.SubViewReels[engine];
                var holderPosition = GetHolderPosition(engine);
                for (var reel = 0; reel < viewReels.Count; reel++)
                {
                    for (var line = 0; line < viewReels[reel].Count; line++)
                    {
                        if (viewReels[reel][line] == _freeSpinsProgressiveIconId)
                        {
                            flights.Add(GetFlyAndSubstituteAction(new IconIndex(reel, line, _freeSpinsProgressiveIconId), engine, _flyObjectProvider.Pop(),
                                _flyTargetProvider.GetNextTarget(), holderPosition, flights.Count * _iconFlyDelay));
                        }
                    }
                }
            }

            var isEndOfProgress = _progressiveStateHelper.IsEndOfProgressReached(current)
                && !_progressiveStateHelper.IsEndOfProgressReached(GameStateMachine.Stop.PreviousResponse);
            if (flights.Count == 0 && !isEndOfProgress)
            {
                _slotSwitcher.SwitchDarkening(current);
                return;
            }

            var actions = new List<AbstractIntervalAction>();
            if (flights.Count > 0)
            {
                OnCoinsFlyStarted();
                actions.Add(new ParallelInterval(flights));
                actions.Add(new FuncIntervalAction(() =>
                {
                    OnCoinsFlyEnded();
                    _progressiveUpdater.UpdateProgressiveCounter(_flyTargetProvider.GetCurrentMoreToUnlockCount());
                }));
            }

            if (isEndOfProgress)
            {
                var state = _progressiveStateHelper.GetProgressiveState(current);
                actions.Add(new FuncIntervalAction(_slotSwitcher.OnEndOfProgressReached));
                actions.Add(current.ActiveGameZones?.FirstOrDefault() == GameZones.FreeSpinCasinoMoney1
                    ? _animationActionsProvider.GetOpenFirstSlotAnimation(state)
                    : _animationActionsProvider.GetOpenSecondSlotAnimation(state));
            }

            actions.Add(new FuncIntervalAction(() => _slotSwitcher.SwitchDarkening(current)));
            awaiter?.AddRef();
            _flyActivator = new ActionActivator(Game.FramePulse, new SequenceInterval(actions));
            _flyActivator.Ended += () => awaiter?.Release();
            _flyActivator.Start();
        }

        /// <summary>Where the engine's icons' holder stands in the slot's scene (the engine's first cell).</summary>
        private Vector2D GetHolderPosition(int engine)
        {
            var holderName = string.Format(_multiEnvironment.MultiSlotParams.Params[engine].ResourceConvention.IconsHolderName, engine);
            return MachineEnvironment.SlotScene.FindById<GameComponent>(holderName).GetTransformModel().Position;
        }
    }
}
