/*
 * Bet contract: read the bet as a long, or ask for the bet to be updated when needed.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers
{
    public interface ISlot450BetProvider
    {
        long GetBetValue();
        void UpdateBetIfNeeded();
    }
}
