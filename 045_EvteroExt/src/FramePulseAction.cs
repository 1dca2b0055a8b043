/*
 * Adapts a plain Action to the frame pulse interfaces. Each Pulsate call runs the action and then
 * raises FramePulsate with that frame's time.
 */
namespace Evtero.Ext
{
    using System;

    public class FramePulseAction : IManualFramePulse, IFramePulse
    {
        private readonly Action _action;

        /// <summary>
        /// Starts with an empty handler, so raising the event never finds it null.
        /// </summary>
        public event Action<float> FramePulsate = a => {
        };

        public FramePulseAction(Action action)
        {
            this._action = action;
        }

        public float TimeScale { get; set; }

        public void Pulsate(uint frameUid, float frameTime)
        {
            this._action();
            this.FramePulsate(frameTime);
        }
    }
}
