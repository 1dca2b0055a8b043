/*
 * Fades a StreamingPlayer's volume in or out over a set time on the game's frame pulse. SetParams
 * must supply Game, Type and Duration before Apply. Apply builds a linear interpolation action,
 * stops any fade still running and starts the new one. Beginning and Done relay the action's own
 * events, and Stop halts the fade and sets the volume to 1.
 */
using System;
using Slots.Common;
using Evtero;
using Evtero.AudioPlayers;
using Evtero.Actions;
using Evtero.Utils;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines
{
    public class PluginFadeEffect
    {
        private readonly StreamingPlayer sound;

        private ActionActivator activator;

        public event Action Beginning;

        public event Action Done;

        public PluginFadeEffect(StreamingPlayer sound)
        {
            this.sound = sound;
        }

        public void Apply()
        {
            // The volume is read when Apply runs: fade in goes from 0 up to it, and fade out from
            // it down to 0. With volume 0.8 and Fade.In, the action runs from 0 to 0.8.
            var startVolume = Type == Fade.In ? 0f : sound.Volume;
            var endVolume = Type == Fade.In ? sound.Volume : 0f;
            // Duration is in seconds and is turned into milliseconds here, so 1.5 gives 1500.
            var action =
                new InterpolateIntervalAction<float>().WithParameters(
                    Duration * 1000,
                    startVolume,
                    endVolume,
                    (x1, x2, amount) => (float)MathHelper.LinearInterpolation(x1, x2, amount));

            action.ValueChange += value =>
               {
                   // Skips the write once the player is disposed, because the action keeps ticking
                   // on the frame pulse.
                   if (!sound.IsDisposed)
                   {
                       sound.Volume = (float)value;
                   }
               };

            // Only one fade runs at a time; the previous activator is stopped before it is
            // replaced.
            if (activator != null)
            {
                activator.Stop();
            }

            activator = new ActionActivator(Game.FramePulse, action);
            activator.Action.Beginning += () =>
            {
                if (Beginning != null)
                {
                    Beginning();
                }
            };

            activator.Action.Done += () =>
            {
                if (Done != null)
                {
                    Done();
                }
            };

            activator.Start();
        }

        public void Stop()
        {
            if (activator != null)
            {
                activator.Stop();
            }

            if (sound != null && !sound.IsDisposed)
            {
                // Always resets to 1, not to the volume that was in place before Apply.
                sound.Volume = 1f;
            }
        }

        public void SetParams(SlotsGame game, Fade type, float duration)
        {
            Game = game;
            Type = type;
            Duration = duration;
        }

        public SlotsGame Game { get; set; }

        public Fade Type { get; set; }

        public float Duration { get; set; }
    }
}
