using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot203;
using ZALVETIA.Machines.Slot.Slot.Slot203.Animations;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 203 (in the form of 147's and 213's builders): one engine whose wins
    /// scale its icons, its free spins' anticipated stops (on every engine at once, no landing animator given) and its
    /// jackpot button's tooltip.
    /// </summary>
    public class Slot203Builder : MultiEngineScaleComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return PostConstructionFactory.Create(() => new Slot203SlotParams());
        }

        protected override void BuildFreeSpinsAnimationComponent()
        {
            _components.Add(new Slot234FreeSpinsAnimationComponent(new ILandingAnimator[0]));
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new Slot203JackpotTooltipComponent());
        }
    }
}
