/*
 * Declares a disposable provider that returns the user center ticket model for a given challenge
 * type.
 */
using System;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;

namespace ZALVETIA.Common.UserInterface.LotteryTickets
{
    public interface IUserCenterTicketsDataProvider : IDisposable
    {
        UserCenterTicketModel GetTicketModelByChallengeType(Slots.Common.API.Model.Challenges.ChallengeType challengeType);
    }
}
