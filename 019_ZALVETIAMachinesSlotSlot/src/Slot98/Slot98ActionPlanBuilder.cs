/*
 * Builds action plans like the base builder, except that the step played before line animations
 * comes from the random voice component.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot98
{
    internal class Slot98ActionPlanBuilder : BaseActionPlanBuilder
    {
        private readonly RandomVoiceComponent _randomVoiceComponent;

        public Slot98ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, RandomVoiceComponent randomVoiceComponent) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _randomVoiceComponent = randomVoiceComponent;
        }

        /// <summary>
        /// Each call asks the voice component for a new action, so the voice played before the
        /// lines is chosen by that component.
        /// </summary>
        protected override AbstractIntervalAction BuildAnimationBeforeLinesPlay()
        {
            return _randomVoiceComponent.GetRandomVoiceAction();
        }
    }
}
