/*
 * Passes the environment, Load, Subscribe and Unsubscribe calls on to the state listener, and
 * turns its mode events into play and stop events posted to three sound nodes that Load looks up
 * by id. Starting free spins or respins first stops the auto spins' sound. Ending either mode
 * restarts the auto spins' sound only while auto spins still run and the other mode is not active.
 * A sound that Load did not find is skipped, so the component can run with no sounds.
 */
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon
{
    /// <summary>
    /// The background sounds of a game state machine slot's modes (the sounds scene's nodes of the given ids, put in
    /// their play and stop states): the free spins' sound while free spins run, the respins' while respins run, the
    /// auto spins' while auto spins run outside both. The state listener it follows runs as its part.
    /// </summary>
    public class AutoSpinsFreeSpinsSoundComponent : SlotComponent
    {
        /// <summary>
        /// Protected so that subclasses can read the listener's mode flags, as IsFreeSpins does.
        /// </summary>
        protected readonly SlotStateListenerComponent _stateListener;
        private readonly string _freeSpinSoundName;
        private readonly string _autoSpinSoundName;
        private readonly string _respinSoundName;
        private GameComponent _freeSpinSound;
        private GameComponent _autoSpinSound;
        private GameComponent _respinSound;

        /// <summary>
        /// The defaults are the sounds scene ids used when a machine names none of its own.
        /// </summary>
        public AutoSpinsFreeSpinsSoundComponent(SlotStateListenerComponent stateListener,
            string freeSpinSoundName = "free_spins_bg", string autoSpinSoundName = "reels_spin_1",
            string respinSoundName = "respin_background")
        {
            _stateListener = stateListener;
            _freeSpinSoundName = freeSpinSoundName;
            _autoSpinSoundName = autoSpinSoundName;
            _respinSoundName = respinSoundName;
        }

        protected bool IsFreeSpins => _stateListener.IsFreeSpins;

        public override void SetGameEnvironment(ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment environment)
        {
            base.SetGameEnvironment(environment);
            // The listener's lifecycle is driven only through this component: each lifecycle call
            // here is passed on to it.
            _stateListener.SetGameEnvironment(environment);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _stateListener.Load(context);
            // With no sounds scene, all three fields stay null and each Post call does nothing.
            _freeSpinSound = context.SoundsScene?.FindById<GameComponent>(_freeSpinSoundName);
            _autoSpinSound = context.SoundsScene?.FindById<GameComponent>(_autoSpinSoundName);
            _respinSound = context.SoundsScene?.FindById<GameComponent>(_respinSoundName);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _stateListener.Subscribe();
            _stateListener.FreeSpinsStarted += OnFreeSpinsStarted;
            _stateListener.FreeSpinsEnded += OnFreeSpinsEnded;
            _stateListener.ReSpinsStarted += OnReSpinsStarted;
            _stateListener.ReSpinsEnded += OnReSpinsEnded;
            _stateListener.AutoSpinsStarted += OnAutoSpinsStarted;
            // The end of auto spins stops their sound directly, whatever mode is active.
            _stateListener.AutoSpinsEnded += StopAutoSpinSound;
            _stateListener.BonusExited += OnBonusExited;
        }

        public override void Unsubscribe()
        {
            // Handlers are removed before the listener unsubscribes, the reverse of the order in
            // Subscribe.
            _stateListener.FreeSpinsStarted -= OnFreeSpinsStarted;
            _stateListener.FreeSpinsEnded -= OnFreeSpinsEnded;
            _stateListener.ReSpinsStarted -= OnReSpinsStarted;
            _stateListener.ReSpinsEnded -= OnReSpinsEnded;
            _stateListener.AutoSpinsStarted -= OnAutoSpinsStarted;
            _stateListener.AutoSpinsEnded -= StopAutoSpinSound;
            _stateListener.BonusExited -= OnBonusExited;
            _stateListener.Unsubscribe();
            base.Unsubscribe();
        }

        /// <summary>Plays the free spins' sound of the mode the free spins run in (one sound for all modes here).</summary>
        public virtual void StartFreeSpinsSound(int freeSpinModeId)
        {
            StartFreeSpinsSound();
        }

        public void StartFreeSpinsSound()
        {
            // The free spins' sound takes the place of the auto spins' sound rather than playing
            // over it.
            StopAutoSpinSound();
            Post(_freeSpinSound, "play");
        }

        protected virtual void StopFreeSpinsBgSound()
        {
            Post(_freeSpinSound, "stop");
        }

        protected void StartAutoSpinSound()
        {
            Post(_autoSpinSound, "play");
        }

        protected void StopAutoSpinSound()
        {
            Post(_autoSpinSound, "stop");
        }

        /// <summary>The slot's bonus game ended (nothing to do by default).</summary>
        protected virtual void OnBonusExited()
        {
        }

        private void OnFreeSpinsStarted()
        {
            // The mode id comes from the last response; it is 0 when there is none.
            StartFreeSpinsSound(LastResponse?.freeSpinModeId ?? 0);
        }

        private void OnFreeSpinsEnded()
        {
            StopFreeSpinsBgSound();
            // Example: free spins end while auto spins run and no respins are active, so the auto
            // spins' sound resumes. If respins are still active, the respin sound keeps playing
            // alone.
            if (_stateListener.IsAutoSpins && !_stateListener.IsReSpins)
            {
                StartAutoSpinSound();
            }
        }

        private void OnReSpinsStarted()
        {
            StopAutoSpinSound();
            Post(_respinSound, "play");
        }

        private void OnReSpinsEnded()
        {
            Post(_respinSound, "stop");
            // The mirror of OnFreeSpinsEnded: a free spins round that is still running keeps its
            // own sound instead of the auto spins' sound.
            if (_stateListener.IsAutoSpins && !IsFreeSpins)
            {
                StartAutoSpinSound();
            }
        }

        private void OnAutoSpinsStarted()
        {
            // Auto spins that start inside free spins or respins leave that mode's sound playing.
            if (!IsFreeSpins && !_stateListener.IsReSpins)
            {
                StartAutoSpinSound();
            }
        }

        private static void Post(GameComponent sound, string state)
        {
            if (sound != null)
            {
                // The returned task is discarded, so Post returns at once and does not wait for
                // the state change.
                _ = sound.PostStateMachineEventAsync(state);
            }
        }
    }
}
