/*
 * Screen that raises TutorialButtonClicked and CloseButtonClicked.
 */
using System;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base
{
    public interface IInfinityChallengeScreen
    {
        event Action TutorialButtonClicked;
        event Action CloseButtonClicked;
    }
}
