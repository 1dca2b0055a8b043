using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Enums;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel
{
    /// <summary>A wheel an answer starts: its name, its spins' counters and its wedges.</summary>
    public class Slot450WheelModel
    {
        public string WheelName { get; set; }

        public int TotalCounter { get; set; }

        public int CurrentCounter { get; set; }

        public List<Slot450WheelWedgeModel> Wedges { get; set; } = new List<Slot450WheelWedgeModel>();
    }

    /// <summary>A wheel an answer spun: the wheel, the wedge it stopped on and the selection the player made.</summary>
    public class Slot450PlayedWheelModel
    {
        public int SelectionId { get; set; }

        public int WonWedgeId { get; set; }

        public Slot450WheelModel Wheel { get; set; }
    }

    /// <summary>A wedge of a wheel and its prize.</summary>
    public class Slot450WheelWedgeModel
    {
        public int WedgeId { get; set; }

        public Slot450WheelPrizeModel Prize { get; set; }
    }

    /// <summary>A wedge's prize: its kind and its value (coins times the bet, free spins or a jackpot's id).</summary>
    public class Slot450WheelPrizeModel
    {
        public Slot450WheelPrizeType PrizeType { get; set; }

        public double Value { get; set; }
    }
}
