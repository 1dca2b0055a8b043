/*
 * Plugs Slot76WildActivator into the common wild activator component, with maxWildsPerReel
 * defaulting to 2 and every constructor argument handed to the base class.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot76
{
    internal class Slot76WildActivatorComponent : CommonWildActivatorComponent
    {
        public Slot76WildActivatorComponent(
            int                                    slotColumns,
            IEnumerable<IconDescr>                 wildIndexes,
            int                                    maxWildsPerReel = 2,
            List<int>                              wildReelsIndexes = null) : base(slotColumns, wildIndexes, maxWildsPerReel, wildReelsIndexes) { }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, GameComponent[][] wilds, GameComponent animIconHolder,
            IReelAnimationNameConvention nameConvention = null)
        {
            // The symbol size comes from the environment's reel config. animIconHolder goes
            // through an as cast, so a holder that is not a SceneObject arrives as null.
            return new Slot76WildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder as SceneObject, _wildIndexes, nameConvention);
        }
    }
}
