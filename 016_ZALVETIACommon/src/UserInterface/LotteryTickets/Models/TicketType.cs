/*
 * Lists ticket sizes starting at 1, so the zero default matches no named member.
 */
namespace ZALVETIA.Common.UserInterface.LotteryTickets.Models
{
    public enum TicketType
    {
        Small = 1,
        Medium,
        Large,
        XL,
        XXL,
        XXXL,

        Petit,
        Tiny,
        Little,
        Mini,
        Minor,
    }
}
