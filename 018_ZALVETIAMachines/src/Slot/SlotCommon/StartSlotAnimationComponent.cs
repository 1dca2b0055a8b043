using System;
using System.Linq;
using Evtero;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Plays the slot's start animation (the "start_slot" node of the slot scene and of its sounds scene) when the
    /// slot starts, and frees it once the animation and its sound have played.
    /// </summary>
    public class StartSlotAnimationComponent : SlotComponent
    {
        private const string START_SLOT_ID = "start_slot";

        protected readonly string _animStateName;
        protected readonly bool _isPopup;
        protected LoadContext _loadContext;
        protected BaseReelsGame _reelsGame;
        protected GameComponent _sceneObject;
        protected GameComponent _soundObject;
        protected AbstractState _animState;
        protected AbstractState _soundState;

        /// <summary>The longer of the animation and its sound, in milliseconds.</summary>
        protected float MaxAnimTime;

        protected GameTimer FreeResoursesTimer;

        public StartSlotAnimationComponent(string animStateName = "anim", bool isPopup = true)
        {
            _animStateName = animStateName;
            _isPopup = isPopup;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _loadContext = context;
            _reelsGame = context.ReelsGame;
            _sceneObject = context.Scene?.FindById<GameComponent>(START_SLOT_ID);
            _soundObject = context.SoundsScene?.FindById<GameComponent>(START_SLOT_ID);
            _animState = FindState(_sceneObject);
            _soundState = FindState(_soundObject);
        }

        public override void Initialize()
        {
            base.Initialize();
            if (_sceneObject == null)
                return;
            _sceneObject.PostStateMachineEventAsync(_animStateName);
            _soundObject?.PostStateMachineEventAsync(_animStateName);
            StartFreeResourceTimer();
        }

        public override void Unload(LoadContext context)
        {
            FreeResources();
            base.Unload(context);
        }

        /// <summary>Frees the animation once the longer of it and its sound has played.</summary>
        protected virtual void StartFreeResourceTimer()
        {
            MaxAnimTime = Math.Max(_animState?.EnterAction?.DurationInMilliseconds ?? 0f,
                _soundState?.EnterAction?.DurationInMilliseconds ?? 0f);
            FreeResoursesTimer = new GameTimer((int)Math.Ceiling(MaxAnimTime), _sceneObject.Game.FramePulse);
            FreeResoursesTimer.Elapsed += FreeResources;
            FreeResoursesTimer.Start();
        }

        /// <summary>Stops the timer and lets the start animation go.</summary>
        protected virtual void FreeResources()
        {
            if (FreeResoursesTimer != null)
            {
                FreeResoursesTimer.Elapsed -= FreeResources;
                FreeResoursesTimer.Dispose();
                FreeResoursesTimer = null;
            }
            _sceneObject = null;
            _soundObject = null;
            _animState = null;
            _soundState = null;
        }

        private AbstractState FindState(GameComponent component)
        {
            return (component as SceneObject)?.StateMachine?.Children.FirstOrDefault(state => state.Id == _animStateName);
        }
    }
}
