/*
 * Posts a play or stop event to the state machine of each of a set of sound components found by id
 * in the sounds scene. Entering the respins state machine's begin free spins, free spin recovery,
 * begin respins or respins recovery state plays them, so resuming into either feature starts them
 * too, and entering either end state stops them. GetStateMachineInternal resolves and stores that
 * state machine, and Subscribe uses it unchecked.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using Evtero.Scene.V2ToV3Migration;
using ReelsEngine.V2ToV3Migration;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The free spins' background sounds of a respins slot (its sounds scene's nodes of the given ids): their play
    /// state as the free spins or the respins begin (or the slot opens in them), their stop state as they end.
    /// </summary>
    public class RespinsFreeSpinsBgSoundComponent : SlotComponent
    {
        private readonly string _playState;
        private readonly string _stopState;
        private readonly string[] _soundIds;
        private List<GameComponent> _sounds = new List<GameComponent>();
        private RespinsStateMachine<SpinResponse> _stateMachine;

        public RespinsFreeSpinsBgSoundComponent(string playState, string stopState, string[] soundIds)
        {
            _playState = playState;
            _stopState = stopState;
            _soundIds = soundIds;
        }

        protected override ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            // The assignment stores the machine for Subscribe and Unsubscribe, and Subscribe
            // dereferences it without a check.
            return _stateMachine = MachineEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // Missing ids, or a missing sounds scene, are dropped, so the list can be empty and
            // Play and Stop then do nothing.
            _sounds = _soundIds.Select(id => context.SoundsScene?.FindById<GameComponent>(id)).Where(sound => sound != null).ToList();
        }

        public override void Subscribe()
        {
            _stateMachine.BeginFreeSpins.Entered += Play;
            _stateMachine.FreeSpinRecovery.Entered += Play;
            _stateMachine.BeginRespins.Entered += Play;
            _stateMachine.RespinsRecovery.Entered += Play;
            _stateMachine.EndOfFreeSpins.Entered += Stop;
            _stateMachine.EndOfRespins.Entered += Stop;
        }

        public override void Unsubscribe()
        {
            // Lets Unsubscribe run when the state machine was never resolved.
            if (_stateMachine == null)
            {
                return;
            }
            _stateMachine.BeginFreeSpins.Entered -= Play;
            _stateMachine.FreeSpinRecovery.Entered -= Play;
            _stateMachine.BeginRespins.Entered -= Play;
            _stateMachine.RespinsRecovery.Entered -= Play;
            _stateMachine.EndOfFreeSpins.Entered -= Stop;
            _stateMachine.EndOfRespins.Entered -= Stop;
        }

        private void Play()
        {
            // Each event's task is discarded, not awaited, so Play returns at once without waiting
            // for any sound.
            _sounds.ForEach(sound => _ = sound.PostStateMachineEventAsync(_playState));
        }

        private void Stop()
        {
            _sounds.ForEach(sound => _ = sound.PostStateMachineEventAsync(_stopState));
        }
    }
}
