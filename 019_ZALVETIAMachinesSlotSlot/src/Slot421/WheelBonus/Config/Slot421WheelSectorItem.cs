/*
 * Data class that pairs a wheel sector's server id and sector id with a prize type.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;

public class Slot421WheelSectorItem
{
    public int ServerId { get; set; }
    public int SectorId { get; set; }
    public Slot421PrizeTypeEnum ContentTypeEnum { get; set; }
}
