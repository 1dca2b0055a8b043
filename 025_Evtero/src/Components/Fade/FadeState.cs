using System;

namespace Evtero.Components.Fade
{
    /// <summary>
    /// The status of a fade behaviour, with an event on each change.
    /// </summary>
    public class FadeState
    {
        private FadeStatus _status;

        public event Action<FadeStatus> StatusChanged;

        public FadeStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;
                _status = value;
                StatusChanged?.Invoke(value);
            }
        }
    }
}
