/*
 * Names the plugin's run states: idle, spin, free spin, none, auto spin and initialization.
 */
namespace ZALVETIA.Machines.VideoSlot
{
	public enum VideoSlotPluginState
	{
		Idle,
		Spin,
		FreeSpin,
		None,
		AutoSpin,
		Initialization
	}
}
