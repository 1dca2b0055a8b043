/*
 * Builds the collectibles tutorial pages by index for the popup's scroll table. Index 0 always
 * gets the dedicated first-page type with the current Reward applied, and every other index is
 * created as T, with the index string as argument. The popup's PostInitialize sets Reward before
 * it builds the table.
 */
using Slots.Common.Scene;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.Popups;

namespace ZALVETIA.Common.UserInterface.Collectibles.Tutorial
{
    public class CollectiblesTutorialPageFactory : ITutorialPageFactory
    {
        private readonly IUiControlFactory _uiControlFactory;

        /// <summary>
        /// Read only when page 0 is created, so a later change does not reach a page that already
        /// exists.
        /// </summary>
        public long Reward { get; set; }

        public CollectiblesTutorialPageFactory (
            IUiControlFactory uiControlFactory
            )
        {
            _uiControlFactory = uiControlFactory;
        }

        public T GetPage<T> (int index) where T : ScrollItemUiControl
        {
            if (index == 0)
            {
                var page = _uiControlFactory.CreateAndInitialize<CollectiblesPage1TutorialItem> ();

                page.SetReward (Reward);

                // T must be CollectiblesPage1TutorialItem or one of its bases; otherwise the
                // as-cast returns null for page 0.
                return page as T;
            }

            return _uiControlFactory.CreateAndInitialize<T> (index.ToString ());
        }
    }
}
