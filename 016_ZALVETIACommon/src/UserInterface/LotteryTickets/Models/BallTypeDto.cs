namespace ZALVETIA.Common.UserInterface.LotteryTickets.Models
{
    /// <summary>
    /// The user's lottery ball as the server sends it: which ball (a BallTypes value), the ticket
    /// values that bound it and the value of the user's tickets.
    /// </summary>
    public class BallTypeDto
    {
        public long BallTypeId { get; set; }

        public long MinTicketsValue { get; set; }

        public long MaxTicketsValue { get; set; }

        public long CurrentUserTicketsValue { get; set; }
    }
}
