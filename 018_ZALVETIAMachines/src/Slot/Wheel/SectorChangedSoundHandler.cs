namespace ZALVETIA.Machines.Slot.Wheel
{
    using Evtero.Components;
    using Evtero.Ext;

    /// <summary>
    /// Plays the sound node anew at each sector passed: its state goes back to the rest state, then to the play
    /// state. A missing node sounds nothing.
    /// </summary>
    public class SectorChangedSoundHandler : IWheelSectorChangedSoundHandler
    {
        private readonly GameComponent _soundObject;
        private readonly string _playState;
        private readonly string _defaultState;

        public SectorChangedSoundHandler(GameComponent soundObject, string playState, string defaultState)
        {
            _soundObject = soundObject;
            _playState = playState;
            _defaultState = defaultState;
        }

        public void OnSectorChanged(IWheelSector sector)
        {
            if (_soundObject == null)
            {
                return;
            }

            _soundObject.PostStateMachineEvent(_defaultState);
            _soundObject.PostStateMachineEvent(_playState);
        }
    }
}
