/*
 * Lists ball colors, with None as the zero default for an unset ball.
 */
namespace ZALVETIA.Common.UserInterface.LotteryTickets.Models
{
    public enum BallTypes
    {
        None,
        Blue,
        Red,
        Yellow,
    }
}
