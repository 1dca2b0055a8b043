/*
 * Declares the user profile tab content. It raises click events for Dralevo, customer support,
 * edit, showroom, account connect and medal info. It takes write-only labels for name, friends
 * count and registration date, the Dralevo state, and standalone and edit flags. It exposes
 * never-null nodes for medals, the medal tooltip and the root. Data arrives as badge pages, a
 * statistics provider for highlights, and a showroom enabled flag.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile
{
    public interface IUserProfileTabContent : IDisposable
    {
        event Action DralevoClicked;

        event Action CustomerSupportClicked;

        event Action EditClicked;

        event Action ShowroomClicked;

        event Action FbConnectClicked;

        event Action MedalInfoClicked;

        [NotNull]
        UserMedalsContainerView MedalsContainerView { get; }

        [NotNull]
        ContainerNode MedalTooltip { get; }
        
        [NotNull]
        ContainerNode ContainerNode { get; }

        bool IsStandaloneMode { set; }

        bool IsEditEnabled { set; }

        /// <summary>
        /// DralevoState is set as a plain string rather than a typed value.
        /// </summary>
        string DralevoState { set; }

        string FriendsCountLabel { set; }

        string RegistrationDateLabel { set; }

        string UserNameLabel { set; }

        void InitializeData(IReadOnlyList<BadgesPage> badgesPages);

        void SetHighlights(IUserProfileStatisticsProvider statisticsProvider);

        void SetShowroomState(bool isEnabled);    
    }
}
