/*
 * Switches between two background sounds found by id in the sounds scene: the free spins' sound
 * and the auto spins' sound. Each is driven by posting "play" or "stop" to its state machine. The
 * _inFreeSpins flag ties the handlers together. An auto spin start plays its sound only outside
 * free spins. A free spins start or recovery sets the flag once and swaps the auto spins' sound
 * for the free spins' one. The free spins' end clears the flag, stops the free spins' sound and
 * resumes the auto spins' sound if the slot state still reports auto spins.
 */
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using AutoSpinEvents = ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using FreeSpins = ReelsEngine.EventArgs.FreeSpins;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The free spins' and the auto spins' background sounds (the sounds scene's nodes of the given ids, put in their
    /// play and stop states): the free spins' sound while free spins run, the auto spins' while auto spins run
    /// outside them.
    /// </summary>
    public class AlternativeAutoSpinsSoundComponent : ListenerSlotComponent,
        IListener<AutoSpinEvents.Start>, IListener<AutoSpinEvents.End>,
        IListener<FreeSpins.Start>, IListener<FreeSpins.Recovery>, IListener<FreeSpins.End>
    {
        protected readonly string _playSoundState = "play";
        protected readonly string _stopSoundState = "stop";
        private readonly string _freeSpinSoundName;
        private readonly string _autoSpinSoundName;
        protected GraphicsSlotGame<BaseReelsGame> _currentSlot;
        private GameComponent _freeSpinSound;
        private GameComponent _autoSpinSound;
        /// <summary>
        /// Set by the first free spins start or recovery and cleared at their end. It stops a
        /// recovery after a start from swapping the sounds a second time and keeps the auto spins'
        /// sound silent while free spins play.
        /// </summary>
        private bool _inFreeSpins;

        /// <summary>
        /// With no ids given, the free spins' sound is the "free_spins_bg" node and the auto spins'
        /// sound is the "reels_spin_1" node.
        /// </summary>
        public AlternativeAutoSpinsSoundComponent()
            : this("free_spins_bg", "reels_spin_1")
        {
        }

        public AlternativeAutoSpinsSoundComponent(string freeSpinSoundName, string autoSpinSoundName)
        {
            _freeSpinSoundName = freeSpinSoundName;
            _autoSpinSoundName = autoSpinSoundName;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // Null when the game scene is of another type; the free spins' end then never resumes
            // the auto spins' sound.
            _currentSlot = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Either field stays null when the sounds scene or a node of that id is missing, and
            // every play or stop on it is skipped through the null-conditional calls.
            _freeSpinSound = MachineEnvironment.SoundsScene?.FindById<GameComponent>(_freeSpinSoundName);
            _autoSpinSound = MachineEnvironment.SoundsScene?.FindById<GameComponent>(_autoSpinSoundName);
        }

        public void Handle(AutoSpinEvents.Start message)
        {
            if (!_inFreeSpins)
            {
                PlayAutoSpinSound();
            }
        }

        public void Handle(AutoSpinEvents.End message)
        {
            StopAutoSpinSound();
        }

        public void Handle(FreeSpins.Start message)
        {
            BeginFreeSpins();
        }

        public void Handle(FreeSpins.Recovery message)
        {
            BeginFreeSpins();
        }

        public void Handle(FreeSpins.End message)
        {
            _inFreeSpins = false;
            StopFreeSpinsBgSound();
            // Comparing with true treats a missing slot the same as no auto spins running.
            if (_currentSlot?.SlotStateListener.IsAutoSpins == true)
            {
                PlayAutoSpinSound();
            }
        }

        /// <summary>Free spins begin on the response: the auto spins' sound gives way to the free spins' one.</summary>
        protected virtual void OnStartFreeSpins(SpinResponse spinResponse)
        {
            StopAutoSpinSound();
            PlayFreeSpinsBgSound();
        }

        protected void PlayFreeSpinsBgSound()
        {
            _freeSpinSound?.PostStateMachineEvent(_playSoundState);
        }

        protected void StopFreeSpinsBgSound()
        {
            _freeSpinSound?.PostStateMachineEvent(_stopSoundState);
        }

        protected void PlayAutoSpinSound()
        {
            _autoSpinSound?.PostStateMachineEvent(_playSoundState);
        }

        protected void StopAutoSpinSound()
        {
            _autoSpinSound?.PostStateMachineEvent(_stopSoundState);
        }

        private void BeginFreeSpins()
        {
            // A recovery arriving after a start, or a repeated start, returns here, so the sounds
            // are swapped only once per free spins run.
            if (_inFreeSpins)
            {
                return;
            }
            _inFreeSpins = true;
            // With no last response the flag is still set but the sounds are not swapped, so auto
            // spin starts stay silent until the free spins' end clears the flag.
            var response = LastResponse;
            if (response != null)
            {
                OnStartFreeSpins(response);
            }
        }
    }
}
