using System;
using System.Collections.Generic;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile
{
    /// <summary>
    /// The profile's medals and badges area: the legacy medal, the badges' strip, their holders and the area's states
    /// (loading, content, no communication) and coins reward. Nothing calls it beyond its making.
    /// </summary>
    public class UserMedalsContainerView
    {
        private readonly UserLegacyMedalView _legacyMedalView;
        private readonly UserProfileBadgesScrollWrapper _badges;
        private readonly IReadOnlyList<ContainerNode> _holders;
        private readonly Action _showLoader;
        private readonly Action _showContent;
        private readonly Action _showNoCommunication;
        private readonly Action _showEmptyContent;
        private readonly Action<double> _showCoinsReward;

        public UserMedalsContainerView(UserLegacyMedalView legacyMedalView, UserProfileBadgesScrollWrapper badges,
            IReadOnlyList<ContainerNode> holders, Action showLoader, Action showContent, Action showNoCommunication,
            Action showEmptyContent, Action<double> showCoinsReward)
        {
            _legacyMedalView = legacyMedalView;
            _badges = badges;
            _holders = holders;
            _showLoader = showLoader;
            _showContent = showContent;
            _showNoCommunication = showNoCommunication;
            _showEmptyContent = showEmptyContent;
            _showCoinsReward = showCoinsReward;
        }
    }
}
