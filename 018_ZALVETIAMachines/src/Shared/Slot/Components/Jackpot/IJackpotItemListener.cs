/*
 * A jackpot listener that can be subscribed and unsubscribed on demand.
 */
namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    public interface IJackpotItemListener
    {
        void Subscribe();

        void Unsubscribe();
    }
}
