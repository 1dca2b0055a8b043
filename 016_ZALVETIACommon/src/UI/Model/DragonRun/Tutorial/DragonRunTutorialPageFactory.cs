/*
 * Creates tutorial pages for the popup by index. Index 0 always yields the reward page with the
 * current Reward written in. Other indexes go to the control factory as type T, with the index
 * passed on. Reward must be set before page 0 is asked for.
 */
using ZALVETIA.Common.UI.UserInterface.Popups;
using Slots.Common;
using Slots.Common.Scene;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tutorial
{
    public class DragonRunTutorialPageFactory: ITutorialPageFactory
    {
        private readonly IUiControlFactory _controlFactory;
        public long Reward { get; set; }

        public DragonRunTutorialPageFactory(IUiControlFactory controlFactory)
        {
            _controlFactory = controlFactory;
        }
        
        public T GetPage<T>(int index) where T : ScrollItemUiControl
        {
            if (index == 0)
            {
                var tutorialPage = _controlFactory.CreateAndInitialize<DragonRunTutorialFirstPage>();
                tutorialPage.SetReward(Reward);
                // as T gives null when the first page can't be cast to T.
                return tutorialPage as T;
            }

            return _controlFactory.CreateAndInitialize<T>(index) ;
        }
    }
}
