/*
 * Returns a tutorial page by index, typed as a chosen ScrollItemUiControl subtype.
 */
using Slots.Common.Scene;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    public interface ITutorialPageFactory
    {
        T GetPage<T>(int index) where T : ScrollItemUiControl;
    }
}
