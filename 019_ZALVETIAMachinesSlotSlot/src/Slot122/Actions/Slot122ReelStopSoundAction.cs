/*
 * Plays a stop sound as each reel reports a direction change. It picks the custom sound when that
 * reel's visible symbols contain a progressive, as judged by Slot122Helper.ContainsProgressive,
 * and the regular sound otherwise. Running the built action subscribes both handlers to the
 * engine. The SlotsStoped handler then unsubscribes both, so the sounds follow the reels of one
 * spin only.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot122;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Actions
{
    internal class Slot122ReelStopSoundAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly ISoundPlayerWrapper _regularStopSound;
        private readonly ISoundPlayerWrapper _customStopSound;
        /// <summary>
        /// One list of draw ids per reel, indexed by the reel id that ReelDirectionChange passes to
        /// the handler.
        /// </summary>
        private readonly List<List<int>> _viewReels;

        internal Slot122ReelStopSoundAction(
            ReelEngine engine,
            ISoundPlayerWrapper baseSound,
            ISoundPlayerWrapper customSound,
            List<List<int>> viewReels)
        {
            _engine = engine;
            _regularStopSound = baseSound;
            _customStopSound = customSound;
            _viewReels = viewReels;
        }

        protected override AbstractIntervalAction Build()
        {
            Action<int> onReelStop = reel =>
            {
                var sound = Slot122Helper.ContainsProgressive(_viewReels[reel]) ? _customStopSound : _regularStopSound;
                // Either sound may be null; that reel then stops silently.
                if (sound == null)
                {
                    return;
                }

                // Stop is called before Play so a sound still playing from an earlier reel is cut
                // off and started again.
                sound.Stop();
                sound.Play();
            };

            // The handler is first assigned null so the lambda below can refer to itself when it
            // unsubscribes.
            Action onSlotStop = null;
            onSlotStop = () =>
            {
                _engine.ReelDirectionChange -= onReelStop;
                _engine.SlotsStoped -= onSlotStop;
            };

            return new FuncIntervalAction(
                () =>
                {
                    _engine.ReelDirectionChange += onReelStop;
                    _engine.SlotsStoped += onSlotStop;
                },
                true);
        }
    }
}
