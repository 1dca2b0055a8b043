using Slots.Common.Scene;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup
{
    /// <summary>
    /// Builds the album chest popup's summary pages, one a column of its table.
    /// </summary>
    public class CollectibleChestPageFactory : ITutorialPageFactory
    {
        private readonly IUiControlFactory _uiControlFactory;

        public CollectibleChestPageFactory(IUiControlFactory uiControlFactory)
        {
            _uiControlFactory = uiControlFactory;
        }

        public T GetPage<T>(int index) where T : ScrollItemUiControl
        {
            return _uiControlFactory.CreateAndInitialize<T>();
        }
    }
}
