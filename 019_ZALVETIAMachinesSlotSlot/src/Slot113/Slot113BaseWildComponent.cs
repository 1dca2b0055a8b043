/*
 * Base for sticky-wild components: it gathers scene, reel and state references and lets subclasses
 * build the animation played when the reels stop. Load, ProcessEnvironment and OnGameSceneLoaded
 * fill the fields that Initialize then uses: the slot scene, the reel engine and "sticky_holder".
 * Initialize also places a new icons layer under the sticky holder. For five stop transitions it
 * keeps the transition's existing action and replaces it with a lazy one built by
 * CreateAnimationActions from the Stop state's current response. Door, fade and sound animations
 * are passed through to the door opener component.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using ReelsEvents = ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot113;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    class Slot113BaseWildComponent : StickyIconComponent
    {
        protected ReelEngine _reelEngine;

        private SceneObject _slotScene;

        protected SceneObject _stickyHolder;

        protected IconsSceneObject _stickyIconsScene;

        protected SceneObject _stickyIcon;

        protected SlotStateListener _slotStateListener;

        /// <summary>
        /// The controls actions only send messages: the disable action sends PopupIsOpened and the
        /// enable action sends Decelerate.
        /// </summary>
        protected AbstractIntervalAction _disableControllsAction;

        protected AbstractIntervalAction _enableControllsAction;

        protected Vector2D _symbolSize;
        private ActionActivator _actionActivator;

        protected SoundPlayerSceneObject _bgSound;
        protected readonly Slot113Config _config;
        private readonly Slot113DoorOpenerComponent _doorOpenerComponent;

        public Slot113BaseWildComponent(Slot113Config config, Slot113DoorOpenerComponent doorOpenerComponent)
        {
            _config = config;
            _doorOpenerComponent = doorOpenerComponent;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _slotScene = context.Scene as SceneObject;
            _slotStateListener = (context.GameScene as GraphicsSlotGame<BaseReelsGame>).SlotStateListener;
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);

            // Unload stops the activator and drops it, so the next GetActionActivator call after a
            // reload makes a fresh one.
            if(_actionActivator != null)
            {
                _actionActivator.Stop();
                _actionActivator = null;
            }
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();

            _symbolSize = ((GameEnvironment)MachineEnvironment).ReelConfig.SymbolSize;
            _reelEngine = ((GameEnvironment)MachineEnvironment).ReelEngine;


            _disableControllsAction = new FuncIntervalAction(() => MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>(), true);
            _enableControllsAction = new FuncIntervalAction(() => MachineEnvironment.EventAggregator.SendMessage<ReelsEvents.Decelerate>(), true);
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);

            _stickyHolder = scene.FindById<SceneObject>("sticky_holder");

            // First throws if "crab_bg" has no SoundPlayerSceneObject beneath it, so the sounds
            // scene must contain one when the game scene loads.
            _bgSound = MachineEnvironment.SoundsScene.BfSearch<SceneObject>("crab_bg").FindByType<SoundPlayerSceneObject>().First();

        }

        public override void Initialize()
        {
            base.Initialize();

            // На нужном шаблоне вызываетеся анимация
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBonus);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopScatter);

            // The handler removes itself on its first call, so its work, including any subclass
            // override, runs for the first InitGame entry only.
            GameStateMachine.InitGame.ParamedEntered += InitGameOnParamedEntered;

            // Uses _slotScene from Load; the layer is added to _stickyHolder, which
            // OnGameSceneLoaded must already have set.
            _stickyIconsScene = new IconsSceneObject(_slotScene.Game)
            {
                DrawOrder = 2
            };

            _stickyHolder.AddChild(_stickyIconsScene);

            _stickyIcon = _reelEngine.IconModel.Icon(15, false) as SceneObject;
        }

        protected ActionActivator GetActionActivator(AbstractAction action = null)
        {
            // Created lazily on the game's frame pulse. A later call with a non-null action swaps
            // the action on the same activator; a call with null returns it unchanged.
            if (_actionActivator == null)
            {
                _actionActivator = new ActionActivator(((GameEnvironment)MachineEnvironment).Game.FramePulse, action);
            }
            else if (action != null)
            {
                _actionActivator.Action = action;
            }

            return _actionActivator;
        }

        /// <summary>
        /// Overrides that do their own work should call this base so the handler gets removed.
        /// </summary>
        protected virtual void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            GameStateMachine.InitGame.ParamedEntered -= InitGameOnParamedEntered;
        }

        protected AbstractIntervalAction GetShowFadeAnimation()
        {
            return _doorOpenerComponent.GetShowFadeAnimation();
        }


        protected AbstractIntervalAction GetHideFadeAnimation()
        {
            return _doorOpenerComponent.GetHideFadeAnimation();
        }

        protected AbstractIntervalAction GetDoorOpenAnimation()
        {
            return _doorOpenerComponent.GetDoorOpenAnimation();
        }

        protected AbstractIntervalAction GetDoorCloseAnimation()
        {
            return _doorOpenerComponent.GetDoorCloseAnimation();
        }

        protected void OpenDoor()
        {
            _doorOpenerComponent.OpenDoor();
        }

        protected void CloseDoor()
        {
            _doorOpenerComponent.CloseDoor();
        }

        protected AbstractIntervalAction GetPlaySoundAnimation()
        {
            return _doorOpenerComponent.GetPlaySoundAnimation();
        }

        protected AbstractIntervalAction GetMuteSoundAnimation()
        {
            return _doorOpenerComponent.GetMuteSoundAnimation();
        }


        /// <summary>
        /// Called each time a stop transition asks for its animation. Subclasses can wrap or
        /// replace baseAnimation using the spin response; the default returns it unchanged.
        /// </summary>
        protected virtual AbstractIntervalAction CreateAnimationActions(SpinResponse spinResponse, AbstractIntervalAction baseAnimation)
        {
            return baseAnimation;
        }

        private void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition)
        {
            // The original action is read once here, before SetLazyAnimation, so every later lazy
            // build wraps that first action.
            var baseAnimation = transition.Action;

            // The response is read when the lambda runs, not now, so each stop uses the Stop
            // state's current response at that moment.
            transition.SetLazyAnimation(() => CreateAnimationActions((GameStateMachine.Stop as ResponseState<SpinResponse>).CurrentResponse, baseAnimation));
        }
    }
}
