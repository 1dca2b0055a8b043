/*
 * Server data naming the icon id used by the double-pay symbol feature.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.RandomFeatures;

public class Slot442DoublePaySymbolDto
{
    public int IconId { get; set; }
}
