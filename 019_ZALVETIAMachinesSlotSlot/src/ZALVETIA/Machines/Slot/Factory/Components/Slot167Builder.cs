using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot167.Jackpot;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 167 (in the form of 184's builder): one slot with the framework's parts
    /// and its jackpot button's tooltip (137's, with no denomination), which takes the reels' touch area and is held
    /// disabled while 167's slot is locked.
    /// </summary>
    public class Slot167Builder : DynamicGameStateMachineBuilder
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
            _components.Add(new Slot167JackpotTooltipComponent(_touchArea));
        }
    }
}
