/*
 * Server data carrying the numeric id of a triggered random feature.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.RandomFeatures;

public class Slot442RandomFeatureDto
{
    public int FeatureId { get; set; }
}
