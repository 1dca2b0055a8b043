/*
 * Places bug and multiplier animations on the reel grid and drives the feature's sounds.
 * Initialize must run first: it collects the holder nodes under each reel animation container,
 * using the container's position as reel and the holder's position as line, and looks up the sound
 * nodes. GetReelAnimAction takes an animation from the pool, attaches it to the matching holder
 * and tracks it. StopAnimations hides, detaches and returns every tracked animation, and Dispose
 * releases the pool and any animation still tracked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Components.RandomFeature;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Machines.Resources;
using Slots.Common.Utils.Machines;
using SpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot205.Bugs.Animations
{
    class Slot205ReelAnimationsController : IDisposable
    {
        #region Constants

        private const string AnimHolderPattern = "holder_{0}";
        private const string ReelAnimPattern = "reel_anim_{0}";
        private const string FullStackSoundId = "full_stack_sound";
        private const string JackpotSoundId = "jackpot_sound";
        private const string RingSoundId = "ring_sound";
        private const string DropSoundId = "drop_sound";
        private const string MaxSoundId = "x10_sound";

        #endregion


        #region Private members

        private readonly ContainerNode _scene;
        private readonly ContainerNode _sounds;

        private readonly Slot205ReelAnimationsPool _animationsPool;

        private ControlNode _maxSound;
        private ControlNode _ringSound;
        private ControlNode _dropSound;
        private ControlNode _jackpotSound;
        private SoundPlayerNode _fullStackSound;

        private readonly List<Slot205ReelAnimObject> _reelAnimObjects = new List<Slot205ReelAnimObject>();
        private readonly List<Slot205JackpotAnimationControl> _jackpotAnimations = new List<Slot205JackpotAnimationControl>();
        private readonly List<Slot205MultiplierAnimationControl> _multiplierAnimations = new List<Slot205MultiplierAnimationControl>();

        #endregion

        #region Constructor

        public Slot205ReelAnimationsController(ContainerNode scene, ContainerNode sounds, ISlotUiControlFactory controlFactory)
        {
            _scene = scene;
            _sounds = sounds;

            // 5 is the starting capacity of each pool stack, not a limit, and the pool creates
            // more controls when a stack is empty.
            _animationsPool = new Slot205ReelAnimationsPool(controlFactory, 5);
        }
        #endregion


        #region Public methods

        public void Initialize()
        {
            var reelAnimations = _scene.FindAllByPattern<ContainerNode>(ReelAnimPattern);

            for (var i = 0; i < reelAnimations.Count; i++)
            {
                var animObjs = reelAnimations[i].FindAllByPattern<ControlNode>(AnimHolderPattern);

                for (var j = 0; j < animObjs.Count; j++)
                {
                    // Reel and line are list positions, so holders must come back in reel and line
                    // order for later lookups to match the feature's coordinates.
                    _reelAnimObjects.Add(new Slot205ReelAnimObject(i, j, animObjs[j]));
                }
            }

            _maxSound = _scene.FindById<ControlNode>(MaxSoundId);
            _ringSound = _scene.FindById<ControlNode>(RingSoundId);
            _dropSound = _scene.FindById<ControlNode>(DropSoundId);
            _jackpotSound = _scene.FindById<ControlNode>(JackpotSoundId);
            // The full-stack sound is the only one read from the sounds container and played
            // directly, while the others are state-machine nodes in the scene.
            _fullStackSound = _sounds.FindById<AbstractNode>(FullStackSoundId).GetSound();

        }

        public AbstractIntervalAction GetReelAnimAction(RandomFeatureTriggerInfo<IMultiWheelFeatureItem> resultItem, int multiplierValue)
        {
            var reel = resultItem.Reel;
            var line = resultItem.Line;

            // First throws if no holder was registered for this reel and line, which includes the
            // case where Initialize has not run.
            var reelAnimObj = _reelAnimObjects.First(x => x.Reel == reel && x.Line == line);

            if (resultItem.Feature.FeatureType == Slots.Common.API.Model.Machine.RandomFeatureType.Bug)
            {
                // multiplierValue also serves as the index into BugColors for bug features.
                var color = Slot205Constants.BugColors[multiplierValue];

                var animation = _animationsPool.GetJackpotAnimation();

                // Tracked so StopAnimations can return it to the pool.
                _jackpotAnimations.Add(animation);

                reelAnimObj.Holder.AddChild(animation);
                
                return resultItem.Line != 3 
                    ? animation.ShowDefault(color) 
                    : animation.ShowJackpot(color);
            }
            else
            {
                var animation = _animationsPool.GetMultiplierAnimation();

                _multiplierAnimations.Add(animation);

                reelAnimObj.Holder.AddChild(animation);

                return animation.Show(multiplierValue);
            }
        }

        public void StopAnimations()
        {
            _jackpotAnimations.ForEach(animation =>
            {
                animation.Hide();
                (animation.Parent as ContainerNode)?.RemoveChild(animation);
                _animationsPool.FreeJackpotAnimation(animation);
            });
            _jackpotAnimations.Clear();

            _multiplierAnimations.ForEach(animation =>
            {
                animation.Hide();
                (animation.Parent as ContainerNode)?.RemoveChild(animation);
                _animationsPool.FreeMultiplierAnimation(animation);
            });
            _multiplierAnimations.Clear();
        }

        public void RestartFlySound()
        {
            // Sends off and then on, so the node gets a restart rather than a second on.
            _dropSound.PostStateMachineEvent("off");
            _dropSound.PostStateMachineEvent("on");
        }

        public void RestartMaximizedSound()
        {
            _maxSound.PostStateMachineEvent("off");
            _maxSound.PostStateMachineEvent("on");
        }

        public void RestartJackpotSound()
        {
            _jackpotSound.PostStateMachineEvent("off");
            _jackpotSound.PostStateMachineEvent("on");
        }

        public void EnableRingSound(bool enable)
        {
            // Unlike the other sounds, the ring sound is switched to a held on or off state
            // instead of being restarted.
            _ringSound.PostStateMachineEvent(enable ? "on" : "off");
        }
        
        public void PlayFullStackSound()
        {
            _fullStackSound.Play();
        }

        #endregion


        #region IDisposable

        public void Dispose()
        {
            // The pool disposes the pooled animations. Animations still tracked here, which
            // happens if StopAnimations has not run, are disposed directly and never returned.
            _reelAnimObjects.Clear();
            _animationsPool.Dispose();
            _jackpotAnimations.ForEach(animation => animation.Dispose());
            _jackpotAnimations.Clear();
            _multiplierAnimations.ForEach(animation => animation.Dispose());
            _multiplierAnimations.Clear();
        }
        #endregion

    }
}
