/*
 * Holds one switcher entry: a game mode, its engine indexes, and two state names.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher
{
	public class SlotSwitcherConfig
	{
		public int GameMode { get; set; }
		public int[] EngineIndexes { get; set; }
		public string ActiveState { get; set; }
		public string InactiveState { get; set; }
	}
}
