using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Enums;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel
{
    /// <summary>
    /// A wheel's prize as its config describes it: its kind, the state its wedge shows, and the frames, free spins
    /// or jackpot it gives.
    /// </summary>
    public class Slot450WheelPrizeInfo
    {
        public Slot450WheelPrizeType PrizeType { get; set; }

        public string PrizeStateName { get; set; }

        public int FramesCount { get; set; }

        public int FreeSpinsCount { get; set; }

        public int JackpotId { get; set; }
    }
}
