using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot74;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot74 game components: four rows whose wild (2) shows the big princess over a reel it fills,
    /// respins with their own sound, and a win line drawn before it blinks.
    /// </summary>
    public class Slot74Builder : CommonComponentsBuilder
    {
        /// <summary>Four rows, as the action plan's wild indexes (0 to 3) run; the princess is wild 2.</summary>
        private readonly DefaultGraphicsSlotParams _parameters = new DefaultGraphicsSlotParams
        {
            SlotRows = 4,
            WildIcons = new List<IconDescr> { new IconDescr(2) }
        };

        public override IGraphicsSlotParams GetSlotParameters()
        {
            return _parameters;
        }

        /// <summary>The princess and the line animation are added as components and handed to the action plan builder.</summary>
        protected override void BuildActionPlanBuilderComponent()
        {
            var princessComponent = new Slot74PrincessComponent();
            var lineAnimationComponent = new Slot74LineAnimationComponent();
            _components.Add(princessComponent);
            _components.Add(lineAnimationComponent);
            _components.Add(new Slot74ActionPlanBuilderComponent(princessComponent, lineAnimationComponent));
        }
    }
}
