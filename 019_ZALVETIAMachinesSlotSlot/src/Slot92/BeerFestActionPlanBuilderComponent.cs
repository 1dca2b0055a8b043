/*
 * Installs the BeerFest action plan builder into the game environment, replacing whichever builder
 * was set before. ProcessEnvironment takes the reel engine, line model, line renderer, animation
 * name and the three activators from the environment. It takes the wild and long icon lists from
 * the inherited graphics slot params. It then passes along the ordinary wilds component received
 * in its constructor, so the builder and every other holder of that component share one state.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.LongIcons;
using ZALVETIA.Machines.Slot.Slot.Slot92.Wilds;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    internal class BeerFestActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private readonly BeerFestOrdinaryWildsComponent _ordinaryWildsComponent;

        public BeerFestActionPlanBuilderComponent(BeerFestOrdinaryWildsComponent ordinaryWildsComponent)
        {
            _ordinaryWildsComponent = ordinaryWildsComponent;
        }

        public override void ProcessEnvironment()
        {
            // Direct cast: an environment of any other type throws InvalidCastException here
            // instead of silently skipping the builder installation.
            var gameEnvironment = (GameEnvironment)MachineEnvironment;
            gameEnvironment.AbstractActionPlanBuilder = new BeerFestActionPlanBuilder(gameEnvironment.ReelEngine,
                                                                                         gameEnvironment.LineModel,
                                                                                         gameEnvironment.LineRenderObject,
                                                                                         gameEnvironment.AnimationName,
                                                                                         gameEnvironment.AnticipatorActivator,
                                                                                         gameEnvironment.WildActivator,
                                                                                         gameEnvironment.FeatureActivator,
                                                                                         _graphicsSlotParams.WildIcons,
                                                                                         _graphicsSlotParams.WildEnumerator,
                                                                                         _graphicsSlotParams.LongIcons,
                                                                                         _ordinaryWildsComponent);
        }
    }
}
