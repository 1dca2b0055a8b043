/*
 * Build returns a single function action that, when run, stops the anticipator of every
 * anticipation icon index on each reel listed for it.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>The anticipation of each anticipated icon stops on each of the engine's reels it plays on.</summary>
    public class StopAnticipationAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly IReelAnimationActivator _anticipatorActivator;
        private readonly IAnticipationConfig _config;

        public StopAnticipationAction(ReelEngine engine, IReelAnimationActivator anticipatorActivator, IAnticipationConfig config)
        {
            _engine = engine;
            _anticipatorActivator = anticipatorActivator;
            _config = config;
        }

        protected override AbstractIntervalAction Build()
        {
            return new FuncIntervalAction(() =>
            {
                // There is nothing to stop without an activator, a config or its anticipation
                // icons; these checks run when the action runs, not at Build.
                if (_anticipatorActivator == null || _config?.AnticipationIcons == null)
                    return;
                for (var index = 0; index < _config.AnticipationIcons.Length; index++)
                {
                    foreach (var reel in _config.AnticipationReels[index])
                    {
                        // Listed reels at or past this engine's ReelCount are skipped: with 5
                        // reels, reel ids 5 and up are ignored.
                        if (reel < _engine.ReelConfig.ReelCount)
                            _anticipatorActivator.Stop(reel, index, _config.AnticipationIcons[index], index);
                    }
                }
            }, true);
        }
    }
}
