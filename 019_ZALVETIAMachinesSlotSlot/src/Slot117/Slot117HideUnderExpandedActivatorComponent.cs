/*
 * Keeps the base component's setup but makes it create Slot117HideUnderExpandedActivator as the
 * wild activator.
 */
using System.Collections.Generic;

using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;

using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    class Slot117HideUnderExpandedActivatorComponent : HideUnderExpandedActivatorComponent
    {
        public Slot117HideUnderExpandedActivatorComponent(
            int slotColumns,
            IEnumerable<IconDescr> wildIndexes,
            List<int> expandedWilds = null) : base(slotColumns, wildIndexes, expandedWilds)
        {

        }

        /// <summary>
        /// Passes the reel config's symbol size and the base's wild and expanded-wild lists; the
        /// holder is cast with as, so a holder that is not an AbstractNode arrives as null.
        /// </summary>
        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, Evtero.Components.GameComponent[][] wilds, Evtero.Components.GameComponent animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            return new Slot117HideUnderExpandedActivator(
                wilds,
                gameEnvironment.ReelConfig.SymbolSize,
                animIconHolder as AbstractNode,
                _wildIndexes,
                nameConvention,
                _expandedWilds);
        }
    }
}
