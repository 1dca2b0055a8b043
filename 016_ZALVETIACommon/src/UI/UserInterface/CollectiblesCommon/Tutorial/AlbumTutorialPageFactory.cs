/*
 * Builds tutorial pages by index. Index 0 becomes the reward page, index LastPageIndex becomes the
 * end-date page, and any other index becomes a generic page of the requested type. The popup sets
 * LastPageIndex, AlbumReward and FeatureEndDate before pages are requested. Until then
 * LastPageIndex is 0, so every index other than 0 gets a generic page.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Slots.Common.Scene;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
{
    public class AlbumTutorialPageFactory : ITutorialPageFactory
    {
        public int LastPageIndex { get; set; }
        public long AlbumReward { get; set; }
        public DateTime FeatureEndDate { get; set; }

        private readonly ICollectiblesControlFactory _collectiblesControlFactory; 

        public AlbumTutorialPageFactory(ICollectiblesControlFactory collectiblesControlFactory)
        {
            _collectiblesControlFactory = collectiblesControlFactory;
        }

        public T GetPage<T>(int index)
            where T : ScrollItemUiControl
        {
            if (index == 0)
            {
                var firstPage = _collectiblesControlFactory.CreateAndInitialize<AlbumTutorialFirstPageItem>();
                firstPage.SetAlbumReward(AlbumReward);

                // The as cast yields null when T is not compatible with the concrete page type.
                return firstPage as T;
            }

            // Checked after index 0, so with a single page the reward page wins and no end-date
            // page is built.
            if (index == LastPageIndex)
            {
                var lastPage = _collectiblesControlFactory.CreateAndInitialize<AlbumTutorialLastPageItem>(index.ToString());
                lastPage.SetFeatureEndDate(FeatureEndDate);

                return lastPage as T;
            }

            return _collectiblesControlFactory.CreateAndInitialize<T>(index.ToString());
        }
    }
    // class AlbumTutorialPageFactory
}
// namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
