/*
 * Passes a jackpot icon's drawable index to the wheel popup.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Wheel 
{ 
    public class Slot451WheelWinModel 
    { 
        public int IconId { get; set; } 
    } 
} 
