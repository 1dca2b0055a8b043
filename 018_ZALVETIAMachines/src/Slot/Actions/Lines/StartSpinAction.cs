/*
 * Builds the start of a spin as one sequence: an instant call that stops the last spin's
 * anticipation, clearing of the drawn lines, a looping spin sound, and then the engine's spin
 * start with the config's delay, speed on the second axis and acceleration time. Anticipation and
 * old lines are removed before the reels move. Build reads the spin config directly, so it must
 * not be null; the anticipator and the anticipation config may be null.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>
    /// The reels start spinning: the anticipation animations of the last spin stop, the lines are cleared, the spin
    /// sound loops and the reels accelerate one after another.
    /// </summary>
    public class StartSpinAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly IReelAnimationActivator _anticipator;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly IReelsLinesObject _lineRenderer;
        private readonly ISoundPlayerWrapper _startSpinSound;
        private readonly ISpinConfig _config;

        public StartSpinAction(ReelEngine engine, IReelAnimationActivator anticipator, IAnticipationConfig anticipationConfig,
            IReelsLinesObject lineRenderer, ISoundPlayerWrapper startSpinSound, ISpinConfig config)
        {
            _engine = engine;
            _anticipator = anticipator;
            _anticipationConfig = anticipationConfig;
            _lineRenderer = lineRenderer;
            _startSpinSound = startSpinSound;
            _config = config;
        }

        protected override AbstractIntervalAction Build()
        {
            return new SequenceInterval(
                new FuncIntervalAction(StopAnticipation, true),
                ActionPlans.Line.ClearLines(_lineRenderer),
                ActionPlans.Sounds.PlayLooping(_startSpinSound),
                ActionPlans.Spin.SpinStart(_engine, _config.SpinStartDelay, new Vector2D(0, _config.SpinSpeed),
                    _config.AccelerationDuration));
        }

        /// <summary>The anticipation of the first anticipated icon stops on each reel it plays on.</summary>
        private void StopAnticipation()
        {
            // Nothing is stopped when there is no anticipator, no anticipation config, or no
            // anticipation icons. AnticipationReels is not checked and needs an entry at index 0
            // once any icon exists.
            if (_anticipator == null || _anticipationConfig?.AnticipationIcons == null || _anticipationConfig.AnticipationIcons.Length == 0)
                return;
            // Only the reels for the first anticipation icon are visited; any other icon's
            // anticipation is not stopped here.
            foreach (var reel in _anticipationConfig.AnticipationReels[0])
            {
                _anticipator.Stop(reel, 0, -1, _anticipationConfig.AnticipationIcons[0]);
            }
        }
    }
}
