/*
 * Reuses Slot115Builder and swaps in Slot128 parameters, icon model, action plan builder and bush
 * animation. It also adds a fast-cash component after the base experience components.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot128;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot128Builder : Slot115Builder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new Slot128Params();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            // Passes the inherited _randomVoiceComponent as it stands at the moment this step
            // runs.
            _components.Add(new Slot128ActionPlanBuilderComponent(_randomVoiceComponent));
        }

        protected override void BuildExperienceAndEvenSendersComponents()
        {
            base.BuildExperienceAndEvenSendersComponents();
            _components.Add(new Slot128FastCashComponent());            
        }

        public override void BuildIconModelComponent()
        {
            _components.Add(new Slot128IconModelComponent());
        }

        /// <summary>
        /// Overrides the base hook and returns a new instance on each call.
        /// </summary>
        protected override SlotComponent GetBushAnimationComponent()
        {
            return new Slot128BushAnimComponent();
        }
    }
}
