namespace ZALVETIA.Common.UserInterface.LotteryTickets.Models
{
    /// <summary>
    /// The lottery tickets a challenge gives, as the user center shows them: their package type.
    /// </summary>
    public class UserCenterTicketModel
    {
        public long PackageTypeId { get; set; }
    }
}
