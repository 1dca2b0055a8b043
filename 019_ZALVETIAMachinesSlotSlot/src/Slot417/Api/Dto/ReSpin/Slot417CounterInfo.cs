/*
 * One re-spin counter, identified by Id, with its total and current amounts.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin
{
    public class Slot417CounterInfo
    {
        public int Id { get; set; }
        public int TotalAmount { get; set; }
        public int CurrentAmount { get; set; }
    }
}
