/*
 * Declares a disposable scroll-list item whose reward display is set from a board reward plus an
 * image manager.
 */
using System;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using Evtero.MVC;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial
{
    public interface IInfinityChallengeTutorialUiControl: IScrollItem, IDisposable
    {
        void InitializeReward(IChallengesImageManager imageManager, BoardReward reward);
    }
}
