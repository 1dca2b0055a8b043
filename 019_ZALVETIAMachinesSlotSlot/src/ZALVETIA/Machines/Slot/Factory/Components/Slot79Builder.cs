using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot49;
using ZALVETIA.Machines.Slot.Slot.Slot79;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 79 from its classes: a ways slot whose wilds and rhinos animate over a win, on its own reel
    /// engine (custom icons shifted in regular free spins), icon enumerator (its strips shifted, no bonus icon on
    /// the first screen) and draw order (wilds and bonus icons above the others, rhinos reversed), its free spins'
    /// icons redrawn as they end.
    /// </summary>
    public class Slot79Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new NWaysGraphicsSlotParams
            {
                WildIcons = RhinoConstants.WILD_ICONS.Select(icon => new IconDescr(icon, 1)).ToList()
            };
        }

        protected override void BuildIconEnumeratorComponent()
        {
            _components.Add(new RhinoIconEnumeratorComponent());
        }

        protected override void BuildReelEngineComponent()
        {
            _components.Add(new RhinoReelEngineComponent());
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new BaseActionPlanBuilderComponent<RhinoActionPlanBuilder>());
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new RhinoDynamicIconUpdateComponent());
            _components.Add(new RhinoDrawOrderComponent(RhinoConstants.RHINO_ICONS,
                RhinoConstants.WILD_ICONS.Concat(RhinoConstants.BONUS_ICONS).ToList()));
        }
    }
}
