using ZALVETIA.Machines.Shared.Slot.Components.Jackpot; 
 
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Wheel 
{ 
    /// <summary>
    /// One sector of the jackpot wheel, looked up by IconId when an icon triggers the wheel.
    /// </summary>
    public class Slot451WheelSectorItem 
    { 
        /// <summary> 
        /// Sector on the wheel. 
        /// </summary> 
        public int SectorIndex { get; set; } 
 
        /// <summary> 
        /// Jackpot type the sector rewards with. 
        /// </summary> 
        public NamedJackpot JackpotType { get; set; } 
 
        /// <summary> 
        /// Multiplier value. 
        /// </summary> 
        public int MultiplierValue { get; set; } 
 
        /// <summary>
        /// IconId is matched against the icon's drawable index to choose the sector.
        /// </summary>
        public int ServerId { get; set; } 
        public int IconId { get; set; } 
    } 
} 
