/*
 * Chest view that plays its animation through AnimateChest.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup.ChestFactory
{
    public interface IBaseChest
    {
        void AnimateChest();
    }
}
