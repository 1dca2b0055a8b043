/*
 * One respin counter: an id with its total and current amounts.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin
{
    public class Slot451CounterInfo
    {
        public int Id { get; set; }
        public int TotalAmount { get; set; }
        public int CurrentAmount { get; set; }
    }
}
