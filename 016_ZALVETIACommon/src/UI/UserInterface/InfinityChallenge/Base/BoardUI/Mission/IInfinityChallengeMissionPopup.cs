/*
 * Mission popup closing with InfinityChallengeMissionPopupCloseResult. InitializeData takes the
 * mission, the skip card count and a tooltip flag that is off by default. The Switch calls choose
 * the content, mega, regular, skip or buy skip state, and the buy skip state needs currency info.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Popups;
using Slots.Common.API.Model.InfinityChallenge;
using Slots.Common.Lobby.Model.Payments;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission
{
    public interface IInfinityChallengeMissionPopup : IPopupV3<InfinityChallengeMissionPopupCloseResult>
    {
        event Action UseSkipCardClicked;
        event Action BuySkipCardClicked;
        
        void DisableButton();
        void EnableButton();

        Task CrumbleCard();
        void ClosePopup();
        void SwitchToContentState();
        void SwitchToMegaState();
        void SwitchToRegularState();
        void SwitchToBuySkipState(SkipCardCurrencyInfo currencyInfo);
        void SwitchToSkipState();

        void InitializeData(MissionInfo missionInfo, int skipMissionCardsCount, bool showTooltip = false);
        void UpdateSkipCardCount(int skipMissionCardsCount);

        /// <summary>
        /// Nullable, so readers must handle a missing fade amount.
        /// </summary>
        float? FadeAmount { get; }
    }
}
