/*
 * Holds linked and unlinked position lists, each split into new and previous entries, for spin,
 * re-spin and start-game results.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;

public class Slot442LinkingFeatureDto
{
	public List<string> NewLinkedPositions { get; set; }
	public List<string> PreviousLinkedPositions { get; set; }
	public List<string> NewUnlinkedPositions { get; set; }
	public List<string> PreviousUnlinkedPositions { get; set; }
}
