/*
 * Declares a challenge-complete popup with a Unit result, set up from images, challenge info and
 * coin formatting, with extra rewards loaded asynchronously.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using Slots.Common.CoinsFormating;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    public interface IChallengeCompletePopup : IPopupV3<Evtero.Unit>
    {
        event Action OnCTAClicked;

        /// <summary>
        /// missionsInfo defaults to null, so callers without missions can omit it.
        /// </summary>
        void PostInitialize(IChallengesImageManager challengesImageManager, ChallengeInfo challengeInfo,
            IChallengesCoinsFormatStrategyFactory coinsFormatStrategyFactory,
            List<ChallengeMission> missionsInfo = null);

        /// <summary>
        /// Receives lookups instead of data: chest info is fetched by an int and a ticket package
        /// by a long, and both lookups are awaitable.
        /// </summary>
        System.Threading.Tasks.Task InitExtraRewardAsync(
            Func<int, System.Threading.Tasks.Task<Slots.Common.API.Model.Collectibles.ChestInfo>> chestsInfo,
            Func<long, System.Threading.Tasks.Task<Slots.Common.API.Model.LotteryTickets.Package>> ticketsInfo);
    }
}
