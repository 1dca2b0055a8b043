/*
 * Declares a disposable tab panel of challenge buttons keyed by ChallengeType, which raises the
 * clicked type and updates button state per type.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.UserCenter;
using Slots.Common.API.Model.Challenges;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public interface IChallengeCenterButtonsItem : IDisposable, ISubMenuContainer
    {
        AbstractNode CenterButton { get; }
        event Action<ChallengeType> TabButtonClicked;

        void InitializeData(List<ChallengeLockButtonInfo> lockButtonInfo);

        /// <summary>
        /// Takes both the button's own type and the active tab's type, plus a completion flag for
        /// that item.
        /// </summary>
        void UpdateButtonState(ChallengeType type, ChallengeType activeTabType, bool isCompletedItem);

        bool IsComingSoonButton(ChallengeType type);

        Dictionary<ChallengeType, ButtonNode> Buttons { get; }

        void Show();
        void Hide();
    }
}
