using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    /// <summary>
    /// Machine 101's (and 120's) spin plans: the framework's plans over its reels, lines and activators; no file shows
    /// a plan of its own.
    /// </summary>
    internal class Slot101ActionPlanBuilder : BaseActionPlanBuilder
    {
        public Slot101ActionPlanBuilder(
            ReelEngine engine,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            string animationName,
            IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons,
            IWildEnumerator wildEnumerator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
                wildIcons, wildEnumerator)
        {
        }
    }
}
