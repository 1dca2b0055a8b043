using Slots.Common;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.FooterEvents;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Changes the slot's bet (its bet manager's feature) as the footer's bet buttons ask; a machine that
    /// confirms a change first overrides the handlers. Each change is told as BetChanged (the footer shows it).
    /// </summary>
    public class BetManagerComponent : ListenerSlotComponent, IListener<BetIncreasePressed>, IListener<BetDecreasePressed>,
        IListener<BetIncreaseMaxPressed>, IListener<BetDecreaseMaxPressed>
    {
        public virtual void Handle(BetIncreasePressed message)
        {
            MachineEnvironment.BetManager?.IncreaseFeature();
            SendBetChanged();
        }

        public virtual void Handle(BetDecreasePressed message)
        {
            MachineEnvironment.BetManager?.DecreaseFeature();
            SendBetChanged();
        }

        public virtual void Handle(BetIncreaseMaxPressed message)
        {
            MachineEnvironment.BetManager?.SetMaxFeature();
            SendBetChanged();
        }

        public virtual void Handle(BetDecreaseMaxPressed message)
        {
            var betManager = MachineEnvironment.BetManager;
            betManager?.SetFeatureValue((int)betManager.MinFeature);
            SendBetChanged();
        }

        private void SendBetChanged()
        {
            var betManager = MachineEnvironment.BetManager;
            if (betManager != null)
            {
                MachineEnvironment.EventAggregator.SendMessage(new BetChanged(betManager.FeatureValue, betManager.TotalFeatureValue));
            }
        }
    }
}
