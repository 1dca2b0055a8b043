using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot179;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 179 (in the form of 184's builder): one slot with the framework's parts
    /// and its jackpot button's tooltip (137's self-closing one), shown as the slot starts outside free spins and bonus, with the
    /// reels' touch area, its button enabled with the footer's big buttons.
    /// </summary>
    public class Slot179Builder : DynamicGameStateMachineBuilder
    {
        private ReelsTouchAreaComponent _touchArea;

        public override void BuildReelsTouchAreaComponent()
        {
            _touchArea = new ReelsTouchAreaComponent();
            _components.Add(_touchArea);
        }

        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new Slot179JackpotTooltipComponent(_touchArea));
        }

        /// <summary>Its chest bonus plays in the slot's bonus holder: its start leaves the screen as it is (as 153's and 162's).</summary>
        protected override void BuildBonusGameComponent()
        {
            _components.Add(new StateMachineStartBonusComponent(false));
        }
    }
}
