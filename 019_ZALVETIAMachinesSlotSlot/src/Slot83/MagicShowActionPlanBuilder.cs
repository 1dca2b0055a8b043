using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    /// <summary>
    /// This slot's action plans: the base ones, and the win lines shown before the cloning respin (the custom line
    /// sequence: the spin's sound stopped, the lines blinking with their sounds, on the regular spin's config).
    /// </summary>
    internal class MagicShowActionPlanBuilder : BaseActionPlanBuilder
    {
        private readonly MachineEnvironment _environment;
        private bool _customLines;

        public MagicShowActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
            string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
            MachineEnvironment environment)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
                wildIcons, wildEnumerator)
        {
            _environment = environment;
        }

        /// <summary>The win lines of the spin, as the regular line animation shows them, in the custom sequence.</summary>
        public AbstractIntervalAction BuildCustomLinesAnimation(List<Line> winLines, List<List<int>> viewReels)
        {
            _customLines = true;
            try
            {
                return BuildRegularLineAnimation(winLines, viewReels, _environment.GameConfig.RegularSpinConfig,
                    _environment.RegularSpinSoundModel);
            }
            finally
            {
                _customLines = false;
            }
        }

        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels,
            List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data,
            ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            return _customLines
                ? MakeCustomSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations)
                : base.MakeRegularLineSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations);
        }
    }
}
