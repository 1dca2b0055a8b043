/*
 * When built, subscribes to the engine's reel-landed and slot-stopped events; it restarts the
 * sound on each landing and drops both handlers when the slot stops.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>From now until the slot stops, the sound plays (from its start) each time one of the engine's reels lands.</summary>
    public class ReelStopSoundAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly ISoundPlayerWrapper _sound;

        public ReelStopSoundAction(ReelEngine engine, ISoundPlayerWrapper sound)
        {
            _engine = engine;
            _sound = sound;
        }

        protected override AbstractIntervalAction Build()
        {
            return new FuncIntervalAction(() =>
            {
                // Without a sound nothing subscribes, so nothing needs dropping later.
                if (_sound == null)
                    return;
                _engine.ReelStoped += OnReelStopped;
                _engine.SlotsStoped += OnSlotStopped;
            }, true);
        }

        private void OnReelStopped(int reel)
        {
            // Stopping first restarts a sound still playing from the previous landing.
            _sound.Stop();
            _sound.Play();
        }

        private void OnSlotStopped()
        {
            // After the slot stops, later landings no longer replay this sound.
            _engine.ReelStoped -= OnReelStopped;
            _engine.SlotsStoped -= OnSlotStopped;
        }
    }
}
