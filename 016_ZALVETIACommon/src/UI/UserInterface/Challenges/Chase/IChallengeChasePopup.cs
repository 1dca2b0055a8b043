/*
 * Declares the challenge chase popup, a popup with a bool result, that raises UpdateProgress and
 * exposes a top panel holder node.
 */
using System;
using ZALVETIA.Common.Model.Challenges;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.API.Model.LotteryTickets;
using Slots.Common.Navigation;
using Slots.Common.Timer;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase
{
    public interface IChallengeChasePopup : IPopupV3<bool>
    {
        #region Public properties
        
        event Action UpdateProgress;

        ContainerNode TopPanelHolder { get; }
        
        #endregion
        
        #region Public functionality 

        /// <summary>
        /// Takes everything in one call: challenge, countdown, chest, tickets package, the progress
        /// gained and whether to play the completion animation.
        /// </summary>
        void InitializeData(
            ChallengeInfo challengeInfo,
            CountdownWrapper countdown,
            ChestInfo chestInfo,
            Package ticketsInfo,
            int progressGain,
            bool showCompleteAnimation);

        #endregion
    }
}
