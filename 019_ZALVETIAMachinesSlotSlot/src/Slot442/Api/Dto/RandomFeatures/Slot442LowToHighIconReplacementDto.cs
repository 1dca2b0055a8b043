/*
 * Server data giving the icon id that low icons are replaced with.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.RandomFeatures;

public class Slot442LowToHighIconReplacementDto
{
    public int ToIconId { get; set; }
}
