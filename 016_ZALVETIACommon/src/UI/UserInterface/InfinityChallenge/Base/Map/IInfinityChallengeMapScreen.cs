/*
 * Declares the map screen contract by combining the index navigation, screen and background-music
 * interfaces. Setup is split across two awaitable calls: one takes a DateTime and the list of
 * locations, the other takes a total reward and album badge controls. Two parameterless events
 * report a completely shown map and a board click.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UserInterface;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map
{
    /// <summary>
    /// Provides main container for all infinity challenge boards
    /// </summary>
    public interface IInfinityChallengeMapScreen : IChangeIndexNavigationControl, IInfinityChallengeScreen, IBackgroundSound
    {
        event Action MapShowedCompletely;
        event Action OnBoardClicked;
        Task InitializeAsync(DateTime remainingTime, IList<InfinityChallengeLocation> locationsInfo);
        Task InitializeRewardAsync(InfinityReward totalReward, List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls);
        void UpdateMapLocation();
        void UpdateLocationsProgress(IList<InfinityChallengeLocation> locationsInfo);
        /// <summary>
        /// Omitting the argument passes InfinityChallengeBoardType.Undefined, unlike
        /// ILocationUiControl.GetBoardButton, where the board type must be given.
        /// </summary>
        ButtonNode GetBoardButton(InfinityChallengeBoardType boardType = InfinityChallengeBoardType.Undefined);
    }
}
