using Slots.Common;
using ZALVETIA.Machines.Slot.Events.FooterEvents;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Changes the slot's bet (its bet manager's feature) as the footer's bet buttons ask; a machine that
    /// confirms a change first overrides the handlers.
    /// </summary>
    public class BetManagerComponent : ListenerSlotComponent, IListener<BetIncreasePressed>, IListener<BetDecreasePressed>,
        IListener<BetIncreaseMaxPressed>, IListener<BetDecreaseMaxPressed>
    {
        public virtual void Handle(BetIncreasePressed message)
        {
            MachineEnvironment.BetManager?.IncreaseFeature();
        }

        public virtual void Handle(BetDecreasePressed message)
        {
            MachineEnvironment.BetManager?.DecreaseFeature();
        }

        public virtual void Handle(BetIncreaseMaxPressed message)
        {
            MachineEnvironment.BetManager?.SetMaxFeature();
        }

        public virtual void Handle(BetDecreaseMaxPressed message)
        {
            var betManager = MachineEnvironment.BetManager;
            betManager?.SetFeatureValue((int)betManager.MinFeature);
        }
    }
}
