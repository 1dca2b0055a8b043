/*
 * Action plan builder that follows its scatter line animation with the anticipator stop
 * animations. It forwards every constructor argument unchanged to BaseActionPlanBuilder and
 * overrides only BuildScatterLineAnimation.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ReelsEngine.BaseGame
{
    public class ScatterActionPlanBuilder : BaseActionPlanBuilder
    {
		public ScatterActionPlanBuilder (
			ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
			: base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
		{

        }

		public override AbstractIntervalAction BuildScatterLineAnimation (
			List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
			var parentAction = base.BuildScatterLineAnimation (winLines, viewReels, config, anticipatorConfig, sounds);

			// In the SequenceInterval, the parent's scatter animation comes first and the
			// stop-anticipator actions second. Both are built from the same anticipatorConfig the
			// caller passed.
			return new SequenceInterval (parentAction, BuildStopAnticipatorAnimations (anticipatorConfig));
		}
    }
}
