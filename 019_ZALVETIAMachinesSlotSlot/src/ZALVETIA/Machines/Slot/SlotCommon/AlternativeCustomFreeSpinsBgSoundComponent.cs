using System.Linq;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The free spins' own background sounds (the sounds scene's nodes of the given ids): the first one put in its
    /// play state as the free spins begin (or the slot opens in them), all of them in their stop state as they end.
    /// A machine plays another of them, or another state, through PlayFreeSpinsBgSound.
    /// </summary>
    public class AlternativeCustomFreeSpinsBgSoundComponent : SlotComponent
    {
        private readonly string _playState;
        private readonly string _stopState;
        private readonly string[] _soundIds;
        private GameComponent[] _sounds = new GameComponent[0];

        public AlternativeCustomFreeSpinsBgSoundComponent(string playState, string stopState, params string[] soundIds)
        {
            _playState = playState;
            _stopState = stopState;
            _soundIds = soundIds;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _sounds = _soundIds.Select(id => context.SoundsScene?.FindById<GameComponent>(id)).ToArray();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            if (GameStateMachine != null)
            {
                GameStateMachine.BeginFreeSpins.Entered += Play;
                GameStateMachine.FreeSpinRecovery.Entered += Play;
                GameStateMachine.EndOfFreeSpins.Entered += Stop;
            }
            else if (LoadContext?.ReelsGame != null)
            {
                LoadContext.ReelsGame.StartFreeSpins += OnStart;
                LoadContext.ReelsGame.FreeSpinRecovery += OnRecovery;
                LoadContext.ReelsGame.EndFreeSpins += OnEnd;
            }
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.BeginFreeSpins.Entered -= Play;
                GameStateMachine.FreeSpinRecovery.Entered -= Play;
                GameStateMachine.EndOfFreeSpins.Entered -= Stop;
            }
            else if (LoadContext?.ReelsGame != null)
            {
                LoadContext.ReelsGame.StartFreeSpins -= OnStart;
                LoadContext.ReelsGame.FreeSpinRecovery -= OnRecovery;
                LoadContext.ReelsGame.EndFreeSpins -= OnEnd;
            }
            base.Unsubscribe();
        }

        /// <summary>Plays the free spins' background sound of the index (in the order of the ids).</summary>
        public void PlayFreeSpinsBgSound(int soundIndex)
        {
            PlayFreeSpinsBgSound(_playState, soundIndex);
        }

        /// <summary>Puts the free spins' background sound of the index (in the order of the ids) in the state.</summary>
        public void PlayFreeSpinsBgSound(string state, int soundIndex = 0)
        {
            var sound = soundIndex < _sounds.Length ? _sounds[soundIndex] : null;
            if (sound != null)
            {
                _ = sound.PostStateMachineEventAsync(state);
            }
        }

        private void Play()
        {
            PlayFreeSpinsBgSound(_playState);
        }

        private void Stop()
        {
            for (var i = 0; i < _sounds.Length; i++)
            {
                PlayFreeSpinsBgSound(_stopState, i);
            }
        }

        private void OnStart(ReelsEngine.EventArgs.FreeSpins.Start start) => Play();

        private void OnRecovery(ReelsEngine.EventArgs.FreeSpins.Recovery recovery) => Play();

        private void OnEnd(ReelsEngine.EventArgs.FreeSpins.End end) => Stop();
    }
}
