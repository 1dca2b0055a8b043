/*
 * Produces the collectibles extension tutorial pages by index. Index 0 is always the dedicated
 * first-page type with Reward applied; every other index is created as T from the index string.
 * The extension popup's PostInitialize assigns Reward before the table requests any page, so the
 * first page shows the current value.
 */
using Slots.Common.Scene;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.Popups;

namespace ZALVETIA.Common.UserInterface.Collectibles.TutorialExtension
{
    public class CollectiblesTutorialExtensionPageFactory : ITutorialPageFactory
    {
        private readonly IUiControlFactory _uiControlFactory;

        /// <summary>
        /// Only read when page 0 is built; setting it afterwards changes no existing page.
        /// </summary>
        public long Reward { get; set; }

        public CollectiblesTutorialExtensionPageFactory (
            IUiControlFactory uiControlFactory
            )
        {
            _uiControlFactory = uiControlFactory;
        }

        public T GetPage<T> (int index) where T : ScrollItemUiControl
        {
            if (index == 0)
            {
                var page = _uiControlFactory.CreateAndInitialize<CollectiblesPage1ExtensionTutorialItem> ();

                page.SetReward (Reward);

                // For page 0, T must be CollectiblesPage1ExtensionTutorialItem or a base of it,
                // otherwise the as-cast yields null.
                return page as T;
            }

            return _uiControlFactory.CreateAndInitialize<T> (index.ToString ());
        }
    }
}
