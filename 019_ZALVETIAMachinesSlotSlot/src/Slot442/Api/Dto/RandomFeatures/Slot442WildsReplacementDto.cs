/*
 * Server data listing the positions, as strings, where wilds are placed by the replacement.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.RandomFeatures;

public class Slot442WildsReplacementDto
{
	public List<string> WildsPositions { get; set; }
}
