/*
 * One respin counter: its id with total and current amounts.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin
{
    public class Slot424CounterInfo
    {
        public int Id { get; set; }
        public int TotalAmount { get; set; }
        public int CurrentAmount { get; set; }
    }
}
