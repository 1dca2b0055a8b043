/*
 * Moves a wild reel across the reels during free spins; the wild is drawn as a safe object plus a
 * column of sticky icons. For each free spin response with icon id 15 in the top row of some reel,
 * CreateAnimationActions chains several steps. It locks the controls and plays a one-time start
 * animation. It then plays the safe move, sticky icon slide and rope sound in parallel, unlocks
 * the controls and runs the base animation. _currentWildReel keeps the wild's reel between spins,
 * starting and resetting at -1. Free spin start, recovery and the popup closed after an End event
 * create or remove the sticky icons and switch the background.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot113;
using ZALVETIA.Machines.Slot.Events;
using SoundEvents = ZALVETIA.Machines.Slot.Events.SoundEvents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot113 {
    internal class Slot113WildReelComponent : Slot113BaseWildComponent, IListener<Recovery>, IListener<End>, IListener<SlotEvents.PopupIsClosed>, IListener<SoundEvents.StartFreeSpinsClose> {

        private SceneObject _safeObject;
        private SceneObject _fsBg;
        private SceneObject _fsDarkness;
        private SoundPlayerSceneObject _ropeSound;
        /// <summary>
        /// Set by the End event so the next closed popup removes the sticky icons and restores the
        /// regular background; it is cleared after that.
        /// </summary>
        private bool _isFreeSpinsEnded;
        
        /// <summary>
        /// Marks that there is no wild reel yet. Sticky icons start at X = minus one symbol width,
        /// and the safe's first forward move begins from here.
        /// </summary>
        private const int _initialWildReel = -1;
        private int _currentWildReel = _initialWildReel;
        
        public Slot113WildReelComponent(Slot113Config config, Slot113DoorOpenerComponent doorOpenerComponent) 
            : base(config, doorOpenerComponent) {
        }

        public override void Load(LoadContext context) {
            base.Load(context);
            // Registers the Handle methods for Recovery, End, PopupIsClosed and
            // StartFreeSpinsClose; Unload removes the registration.
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void OnGameSceneLoaded(GameComponent scene) {
            base.OnGameSceneLoaded(scene);
            _stickyHolder = scene.FindById<SceneObject>("sticky_holder_fs");
            _safeObject = scene.FindById<SceneObject>("fs_wild_reels");
            _fsBg = scene.FindById<SceneObject>("background");
            _fsDarkness = scene.FindById<SceneObject>("fs_darkness");
            _ropeSound = MachineEnvironment.SoundsScene.FindById<SceneObject>("pulling_rope").FindByType<SoundPlayerSceneObject>().FirstOrDefault();
        }

        public override void Unload(LoadContext context) {
            base.Unload(context);
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }
        
        protected override void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous) {
            base.InitGameOnParamedEntered(current, previous);
            // A response that still has free spins rebuilds the sticky icons at the start
            // position.
            if (current.FreeSpins.Count > 0) {
                 CreateStickyIcons();
            }
        }
        
        public void Handle(Recovery e) {
            SwitchBg(true);
        }
        
        public void Handle(End e) {
            _isFreeSpinsEnded = true;
        }

         /// <summary>
         /// Acts only after an End event, so popups closed during free spins leave the sticky icons
         /// in place.
         /// </summary>
         public void Handle(SlotEvents.PopupIsClosed e) {
            if(!_isFreeSpinsEnded) {
                return;
            }
            RemoveStickyIcons();
            SwitchBg(false);
            _isFreeSpinsEnded = false;
        }

        public void Handle(SoundEvents.StartFreeSpinsClose e) {
            CreateStickyIcons();
            SwitchBg(true);
        }
        
        private void CreateStickyIcons() {
            // Adds one sticky icon with id 15 per row, all at reel -1, so the first move slides
            // them in from there; OpenDoor runs once after all of them are added.
            for (int i = 0; i < MachineEnvironment.SlotParams.SlotRows; i++) {
                var icon = new IconsInfo {
                    Icon = _stickyIcon,
                    Id = 15,
                    Position = GetPositionInReel(_initialWildReel, i)
                };
                _stickyIconsScene.DrawableIcons.Add(icon);
            }
            OpenDoor();
        }
        
        private void RemoveStickyIcons() {
            for (int i = 0; i < MachineEnvironment.SlotParams.SlotRows; i++) {
                // Gives each stopped entity on the wild's current reel drawable index 15 before
                // the sticky icons and sticky entities are cleared; null entities are skipped.
                var entity = _reelEngine.GetStopedEntity(_currentWildReel, i);
                entity?.AddComponent(ComponentNames.DrawableIndex, 15);
            }
            _currentWildReel = _initialWildReel;
            _stickyIconsScene.DrawableIcons.Clear();
            _reelEngine.EntitiesEngine.RemoveAllStickyIconEntities();
            // Posted in this order, so the safe's state machine passes through posforward_0 before
            // it settles in empty.
            _safeObject.PostStateMachineEvent("posforward_0");
            _safeObject.PostStateMachineEvent("empty");
            CloseDoor();
        }
        
        private void SwitchBg(bool isFreeSpins) {
            _fsBg?.PostStateMachineEvent(isFreeSpins ? "fs" : "regular");
            _fsDarkness?.PostStateMachineEvent(isFreeSpins ? "fs" : "empty");
        }
        
        /// <summary>
        /// Checks only row 0. Returns the first reel whose top icon is id 15, or -1 if there is
        /// none.
        /// </summary>
        private int GetWildReelIndex(List<List<int>> viewReels) {
            for (int i = 0; i < viewReels.Count; i++) {
                if (viewReels[i][0] == 15) {
                    return i;
                }
            }
            return _initialWildReel;
        }

        private AbstractIntervalAction GetMoveAnimation(int index, bool isForward) {
            // A missing safe, state machine or state yields an empty action, so the move sequence
            // still runs without that step.
            if (_safeObject == null || _safeObject.StateMachine == null) {
                return new EmptyIntervalAction();
            }
            string path = isForward ? "posforward_" : "posback_";
            var state = _safeObject.StateMachine.FindStateById(path + index);
            if (state == null) {
                return new EmptyIntervalAction();
            }
            return state.EnterAction;
        }

        private AbstractIntervalAction GetSafeMoveAnimation(int fromReel, int toReel) {
            if (fromReel == toReel) {
                return new EmptyIntervalAction();
            }
            var animations = new List<AbstractIntervalAction>();
            if (fromReel < toReel) {
                // Forward states are numbered by target reel; for example, moving from -1 to 2
                // plays posforward_0, posforward_1 and posforward_2.
                for (var i = fromReel; i < toReel; i++) {
                    animations.Add(GetMoveAnimation(i + 1, true));
                }
            } else {
                // Backward states are numbered from the right edge; for example, with 5 columns,
                // moving from reel 3 to reel 1 plays posback_1 (i = 3) and then posback_2 (i = 2).
                for (var i = fromReel; i > toReel; i--) {
                    var index = MachineEnvironment.SlotParams.SlotColumns - i - 1;
                    animations.Add(GetMoveAnimation(index, false));
                }
            }
            return new SequenceInterval(animations);
        }

        private AbstractIntervalAction GetStickyMoveAnimation(int fromReel, int toReel, float duration) {
            if (fromReel == toReel) {
                return new EmptyIntervalAction();
            }
            // Slides X from fromReel to toReel symbol widths over the given duration; each step
            // writes the new X into every sticky icon and stores it back in the list.
            var animation = new InterpolateIntervalAction<float>().WithParameters(duration, _symbolSize.X * fromReel, _symbolSize.X * toReel, Evtero.Utils.MathHelper.LinearInterpolation);
            animation.ValueChange += delegate (float x) {
                for (var i = 0; i < _stickyIconsScene.DrawableIcons.Count; i++) {
                    var icon = _stickyIconsScene.DrawableIcons[i];
                    icon.Position.X = x;
                    _stickyIconsScene.DrawableIcons[i] = icon;
                }
            };
            return animation;
        }

        private AbstractIntervalAction GetRopeSoundAnimation(int fromReel, int toReel) {
            // Plays no rope sound when the wild stays put, or on the first move from -1; that move
            // gets its sound from GetStartAnimation.
            if (fromReel == toReel || fromReel == _initialWildReel) {
                return new EmptyIntervalAction();
            }
            return new FuncIntervalAction(delegate {
                if (_ropeSound != null) {
                    _ropeSound.Play();
                }
            });
        }

        private AbstractIntervalAction GetStartAnimation(int fromReel) {
            if (fromReel != _initialWildReel) {
                return new EmptyIntervalAction();
            }
            AbstractIntervalAction animation = _safeObject.GetAnimation("start");
            // 254 and 255 differ and neither is -1, so this always yields the rope sound action,
            // which plays alongside the start animation.
            AbstractIntervalAction sound = GetRopeSoundAnimation(254, 255); 
            return new ParallelInterval(animation, sound);
        }
        
        private Vector2D GetPositionInReel(int reelIndex, int lineIndex) {
            return new Vector2D(_symbolSize.X * reelIndex, _symbolSize.Y * lineIndex);
        }

        protected override AbstractIntervalAction CreateAnimationActions(SpinResponse spinResponse, AbstractIntervalAction baseAnimation) {
            // Outside free spins, with no response, or with no wild reel in view, the base
            // animation is returned unchanged.
            if (!_slotStateListener.IsFreeSpins || spinResponse == null) {
                return baseAnimation;
            }
            var wildReelIndex = GetWildReelIndex(spinResponse.ViewReels);
            if (wildReelIndex < 0) {
                return baseAnimation;
            }
            var start = GetStartAnimation(_currentWildReel);
            var moveToReel = GetSafeMoveAnimation(_currentWildReel, wildReelIndex);
            // The sticky tween is given the safe sequence's duration, so the icons and the safe
            // reach the new reel together.
            var stickyTween = GetStickyMoveAnimation(_currentWildReel, wildReelIndex, moveToReel.DurationInMilliseconds);
            var rope = GetRopeSoundAnimation(_currentWildReel, wildReelIndex);
            // Updated once the actions are built but before they play, so the next spin measures
            // its move from this reel.
            _currentWildReel = wildReelIndex;
            return new SequenceInterval(
                _disableControllsAction,
                start,
                new ParallelInterval(
                    stickyTween, 
                    moveToReel, 
                    rope
                ),
                _enableControllsAction, 
                baseAnimation
            );
        }
        
    }
    
}
