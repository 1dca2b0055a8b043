/*
 * Replaces icons either back to their initial values or with one given icon id.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Controllers
{
    public interface ISlot450CoinReplacementController
    {
        void ReplaceIconsToInitial();
        void ReplaceIconsWithIconId(int iconId);
    }
}
