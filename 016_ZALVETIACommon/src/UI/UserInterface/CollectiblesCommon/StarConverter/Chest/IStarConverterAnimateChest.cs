/*
 * Star converter chest view that plays its animation.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter.Chest
{
    public interface IStarConverterAnimateChest
    {
        void AnimateChest();
    }
}
