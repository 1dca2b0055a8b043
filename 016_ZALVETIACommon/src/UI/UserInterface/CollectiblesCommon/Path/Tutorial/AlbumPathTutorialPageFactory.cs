/*
 * Builds tutorial pages on demand for the path tutorial popup. Index 1 always gets the second-page
 * item, whose scene is page1.object, with the current AvailableSteps copied in at creation. Any
 * other index is created as T from the index text.
 */
using Evtero.MVC;
using Slots.Common.Scene;
using ZALVETIA.Common.UI.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Path.Tutorial
{
    public class AlbumPathTutorialPageFactory : ITutorialPageFactory
    {
        private readonly ICollectiblesControlFactory _collectiblesControlFactory;
        
        public int AvailableSteps { get; set; }

        public AlbumPathTutorialPageFactory(ICollectiblesControlFactory collectiblesControlFactory)
        {
            _collectiblesControlFactory = collectiblesControlFactory;
        }

        public T GetPage<T>(int index) where T : ScrollItemUiControl
        {
            if (index == 1)
            {
                var page = _collectiblesControlFactory.CreateAndInitialize<AlbumPathTutorialSecondPageItem>();
                page.AvailableSteps = AvailableSteps;
                // The as cast yields null instead of throwing if T cannot hold this item type.
                return page as T;
            }
            return _collectiblesControlFactory.CreateAndInitialize<T>(index.ToString());
        }
    }
}
