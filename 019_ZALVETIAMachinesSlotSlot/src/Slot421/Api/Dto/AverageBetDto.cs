/*
 * Wraps one long average bet value, carried by all four Slot421 response types.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto
{
    public class AverageBetDto
    {
        public long AvgBet { get; set; }
    }
}
