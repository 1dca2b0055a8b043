/*
 * Single-reel stop step that treats reel index 3 specially. Anticipation started for any reel is
 * shown on reel 3 with reel 3's anticipator sound. The built stop is followed by a
 * StopAnticipationAction on reel 3, or on any reel whose anticipation is not shown.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Actions.Stop;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot205.Animations
{
    class Slot205SingleReelStopAction : SingleReelStopAction
    {
        /// <summary>
        /// Arguments go to the base constructor in its own order, which differs from this
        /// signature.
        /// </summary>
        public Slot205SingleReelStopAction(
            int reelId,
            ReelEngine engine,
            IList<int> iconsOnReel,
            IAnticipationConfig config,
            int stopDelay,
            bool showAnticipation,
            bool accelerateReel, 
            IReelAnimationActivator anticipatorActivator,
            IReelSoundModel sounds
        ) : base(engine, reelId, iconsOnReel, stopDelay, showAnticipation, config, accelerateReel, sounds,
            anticipatorActivator)
        {
        }

        protected override AbstractIntervalAction Build()
        {
            var action = base.Build();

            // Example: reel 1 with anticipation returns the plain stop, while reel 1 without it,
            // or reel 3 either way, gets the stop-anticipation step appended.
            if (_reelId != 3 && _showAnticipation)
                return action;

            var stopAction = new StopAnticipationAction(_engine, _anticipatorActivator, _config);

            return new SequenceInterval(action, stopAction);
        }

        protected override IEnumerable<AbstractIntervalAction> ShowAnticipator(int index)
        {
            var anticipatedIconId = _config.AnticipationIcons[index];
            return new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() =>
                {
                    // The visual starts only when an activator exists and reel 3 is listed for
                    // this anticipation index, but the sound is queued either way.
                    if (_anticipatorActivator != null && _config.AnticipationReels[index].Contains(3))
                        _anticipatorActivator.Start(3, -1, anticipatedIconId, index);
                }),
                new PlaySoundAction(_sounds.GetAnticipatorSound(3, index))
            };
        }
    }
}
