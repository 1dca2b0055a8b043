/*
 * Builds tutorial pages by index. GetPage asks the resolver's infinity control factory for the
 * page at that index and hands it the image manager and board reward set on this factory. It then
 * returns the page cast to the requested type, or null when the page is not of that type. Both
 * properties are read at each call.
 */
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Slots.Common.Scene;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial
{
    public class InfinityChallengeTutorialPageFactory : ITutorialPageFactory
    {
        public IChallengesImageManager ChallengesImageManager { get; set; }
        public BoardReward BoardReward { get; set; }

        private readonly BoardGameUiControlFactoryResolver _uiControlFactoryResolver;

        public InfinityChallengeTutorialPageFactory(BoardGameUiControlFactoryResolver uiControlFactoryResolver)
        {
            _uiControlFactoryResolver = uiControlFactoryResolver;
        }

        public T GetPage<T>(int index) where T : ScrollItemUiControl
        {
            var page = _uiControlFactoryResolver.InfinityUiControlFactory.InfinityChallengeTutorialItemAsync(
                index);
            // The reward is applied before the cast, so it reaches the page even when the cast
            // then yields null.
            page.InitializeReward(ChallengesImageManager, BoardReward);

            return page as T;
        }
    }
}
