using System;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot118
{
    /// <summary>
    /// The game zone the machine plays in, shared by the state machine's transitions and the machine's components: none
    /// before the start's answer, the regular game's zone, or the free spins' zone (an answer with free spins left asks
    /// for it). The state machine's SwitchEngine state, and the free spins' begin, switch to the zone of the answer
    /// they are entered with; the zones' engines follow ZoneSwitched. The zones and their reading from the answer are invented.
    /// </summary>
    internal class Slot118GameZoneManager : EnvironmentComponent
    {
        public const int NoZone = -1;
        public const int RegularZone = 0;
        public const int FreeSpinsZone = 1;

        private Slot118GameStateMachine<SpinResponse> _stateMachine;

        /// <summary>The last answer the game state machine's component received.</summary>
        public SpinResponse Response { get; set; }

        public int Zone { get; private set; } = NoZone;

        public event Action<int> ZoneSwitched;

        public static int ZoneOf(SpinResponse response) => response.FreeSpins.Count > 0 ? FreeSpinsZone : RegularZone;

        public bool IsSwitchNeeded(SpinResponse response) => ZoneOf(response) != Zone;

        /// <summary>Plays the answer's zone; nothing happens when it is the current one.</summary>
        public void SwitchTo(SpinResponse response)
        {
            var zone = ZoneOf(response);
            if (zone == Zone)
                return;

            Zone = zone;
            ZoneSwitched?.Invoke(zone);
        }

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            return _stateMachine = MachineEnvironment.GetGameStateMachine<Slot118GameStateMachine<SpinResponse>>();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _stateMachine.SwitchEngine.ParamedEntering += OnSwitchEngineEntering;
            _stateMachine.BeginFreeSpins.ParamedEntering += OnSwitchEngineEntering;
        }

        public override void Unsubscribe()
        {
            if (_stateMachine != null)
            {
                _stateMachine.SwitchEngine.ParamedEntering -= OnSwitchEngineEntering;
                _stateMachine.BeginFreeSpins.ParamedEntering -= OnSwitchEngineEntering;
            }
            base.Unsubscribe();
        }

        private void OnSwitchEngineEntering(SpinResponse current, SpinResponse previous)
        {
            SwitchTo(current ?? Response);
        }
    }
}
