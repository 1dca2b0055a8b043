/*
 * Build assembles one series per reel stop in a fixed order: the anticipation start and sound for
 * each anticipation icon index, optional acceleration with its sound, the stop delay, the stop
 * command, and, for an anticipated reel, a wait for landing followed by HideAnticipator.
 * ShowAnticipator and CreateAccelerationAction are virtual, so a machine can replace those steps.
 * The activator calls run inside lambdas, so they act when the series reaches them, not at Build.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Actions.Sounds;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>
    /// One reel's stop: an anticipated reel shows its anticipation and, when asked, speeds up (with the acceleration
    /// sound) before its delay; then it stops on its icons, and an anticipated reel's anticipation ends as it lands.
    /// </summary>
    public class SingleReelStopAction : BaseAction
    {
        protected readonly ReelEngine _engine;
        protected readonly int _reelId;
        protected readonly IList<int> _iconsOnReel;
        protected readonly int _stopDelay;
        protected readonly bool _showAnticipation;
        protected readonly IAnticipationConfig _config;
        protected readonly bool _accelerateReel;
        protected readonly IReelSoundModel _sounds;
        protected readonly IReelAnimationActivator _anticipatorActivator;

        public SingleReelStopAction(ReelEngine engine, int reelId, IList<int> iconsOnReel, int stopDelay, bool showAnticipation,
            IAnticipationConfig config, bool accelerateReel, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator)
        {
            _engine = engine;
            _reelId = reelId;
            _iconsOnReel = iconsOnReel;
            _stopDelay = stopDelay;
            _showAnticipation = showAnticipation;
            _config = config;
            _accelerateReel = accelerateReel;
            _sounds = sounds;
            _anticipatorActivator = anticipatorActivator;
        }

        protected override AbstractIntervalAction Build()
        {
            var actions = new List<AbstractIntervalAction>();
            // Anticipation is shown before the acceleration and the delay, so it plays during the
            // reel's remaining spin.
            if (_showAnticipation)
            {
                for (var index = 0; index < _config.AnticipationIcons.Length; index++)
                    actions.AddRange(ShowAnticipator(index));
            }
            if (_accelerateReel)
            {
                actions.Add(new PlaySoundAction(_sounds.GetReelAccelerationSound()));
                actions.Add(CreateAccelerationAction(new Vector2D(0, _config.AnticipatedSpinSpeed)));
            }
            actions.Add(new DelayAction(_stopDelay));
            actions.Add(new ReelStopAction(_engine, _reelId, _iconsOnReel));
            if (_showAnticipation)
            {
                // WaitForReelStop holds HideAnticipator back until the reel has actually landed.
                actions.Add(new WaitForReelStop(_engine, _reelId));
                actions.Add(new FuncIntervalAction(HideAnticipator, true));
            }
            return new SeriesAction(actions);
        }

        /// <summary>The reel's speeding up to the velocity over the config's acceleration (a machine may make its own action).</summary>
        protected virtual AbstractIntervalAction CreateAccelerationAction(Vector2D velocity)
        {
            // The engine is asked to reach the velocity over the config's AcceleratedDuration.
            return new FuncIntervalAction(() => _engine.ChangeVelocity(_reelId, velocity, _config.AcceleratedDuration), true);
        }

        /// <summary>The reel's anticipation of the index's icon starts (where the reel is one it plays on) with its sound.</summary>
        protected virtual IEnumerable<AbstractIntervalAction> ShowAnticipator(int index)
        {
            // The icon id is read when the steps are built; the reel check and the icon's position
            // are worked out only when the first step runs.
            var anticipatedIconId = _config.AnticipationIcons[index];
            return new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() =>
                {
                    // The activator starts only on reels listed for this index, but the sound step
                    // is added for every index. The position is the first match in the reel's
                    // icons, or -1 when the icon is absent: icons [4, 7, 2] with icon 7 give 1.
                    if (_anticipatorActivator != null && Array.IndexOf(_config.AnticipationReels[index], _reelId) != -1)
                        _anticipatorActivator.Start(_reelId, _iconsOnReel.IndexOf(anticipatedIconId), anticipatedIconId, index);
                }, true),
                new PlaySoundAction(_sounds.GetAnticipatorSound(_reelId, index))
            };
        }

        /// <summary>
        /// Mirrors ShowAnticipator over every index. The activator stops only on reels listed for
        /// that index, while each index's anticipator sound for this reel is stopped whether or not
        /// the reel is listed; a missing sound is skipped.
        /// </summary>
        private void HideAnticipator()
        {
            for (var index = 0; index < _config.AnticipationIcons.Length; index++)
            {
                if (_anticipatorActivator != null && Array.IndexOf(_config.AnticipationReels[index], _reelId) != -1)
                    _anticipatorActivator.Stop(_reelId, index, _config.AnticipationIcons[index], index);
                _sounds.GetAnticipatorSound(_reelId, index)?.Stop();
            }
        }
    }
}
