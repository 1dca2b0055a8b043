/*
 * Finds per-cell animation holders and several sound nodes in a scene, then plays and resets them
 * by posting state-machine events. Initialize must run before any other member, because it fills
 * the holder list and the sound fields. Groups matching reel_anim_ and their holder_ children are
 * indexed by the order in which they are found, giving each holder a (reel, line) pair.
 * GetReelAnimAction looks up one cell and returns an action that posts "<anim>_anim" and waits.
 * Sounds are restarted by posting "off" then "on". The full-stack sound comes from a separate
 * sounds component through a sound wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot205.Bugs
{
    internal class ReelAnimationsController
    {
        private const string AnimHolderPattern = "holder_{0}";
        private const string ReelAnimPattern = "reel_anim_{0}";
        private const string JackpotSoundId = "jackpot_sound";
        private const string RingSoundId = "ring_sound";
        private const string DropSoundId = "drop_sound";
        private const string MaxSoundId = "x10_sound";
        private readonly GameComponent _scene;
        private readonly GameComponent _sounds;
        private GameComponent _maxSound;
        private GameComponent _ringSound;
        private GameComponent _dropSound;
        private GameComponent _jackpotSound;
        private ISoundPlayerWrapper _fullStackSound;

        /// <summary>
        /// Empty until Initialize, which appends to it, so calling Initialize twice would add each
        /// holder again.
        /// </summary>
        private readonly List<ReelAnimObject> _reelAnimObjects = new List<ReelAnimObject>();

        public ReelAnimationsController(GameComponent scene, GameComponent sounds)
        {
            _scene = scene;
            _sounds = sounds;
        }

        public void Initialize()
        {
            var reelAnimGroups = Utils.FindAllByPattern(_scene, ReelAnimPattern);

            // Reel index i and line index j are positions in the found lists, not numbers parsed
            // from the node names.
            for (int i = 0; i < reelAnimGroups.Count; i++)
            {
                var animGroup = reelAnimGroups[i];
                var allHolders = Utils.FindAllByPattern(animGroup, AnimHolderPattern);
                for (int j = 0; j < allHolders.Count; j++)
                {
                    _reelAnimObjects.Add(new ReelAnimObject(i, j, allHolders[j]));
                }
            }

            // These four sounds are looked up in the scene, while the full-stack sound comes from
            // _sounds.
            _maxSound = _scene.FindById(MaxSoundId);
            _ringSound = _scene.FindById(RingSoundId);
            _dropSound = _scene.FindById(DropSoundId);
            _jackpotSound = _scene.FindById(JackpotSoundId);
            _fullStackSound = GetFullStackSound();
        }

        public AbstractIntervalAction GetReelAnimAction(int reel, int line, string anim)
        {
            // First throws InvalidOperationException when no holder matches the reel and line, for
            // example before Initialize has run.
            return _reelAnimObjects.First(x => x.Reel == reel && x.Line == line).Scene.PostStateMachineEventAndWait(anim + "_anim");
        }

        public void StopAnimations()
        {
            foreach (var reelAnimObject in _reelAnimObjects)
            {
                // Posts "default" to every holder, returning all cells to their idle state.
                reelAnimObject.Scene.PostStateMachineEvent("default");
            }
        }

        public void RestartFlySound()
        {
            // Posting "off" before "on" makes the sound start from the beginning even if it is
            // already playing.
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
            // Unlike the restart methods, this posts a single event that switches the ring sound
            // on or off.
            _ringSound.PostStateMachineEvent(enable ? "on" : "off");
        }

        private ISoundPlayerWrapper GetFullStackSound()
        {
            return Utils.GetSoundWrapper(_sounds.FindById("full_stack_sound"));
        }

        public void PlayFullStackSound()
        {
            _fullStackSound.Play();
        }
    }

    /// <summary>
    /// Holds one animation holder node together with the reel and line indices it was assigned in
    /// Initialize.
    /// </summary>
    internal class ReelAnimObject
    {
        public int Reel { get; }
        public int Line { get; }
        public GameComponent Scene { get; }

        public ReelAnimObject(int reel, int line, GameComponent scene)
        {
            Reel = reel;
            Line = line;
            Scene = scene;
        }
    }
}
