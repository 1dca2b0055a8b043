/*
 * Names three free spin modes: none, ordinary and gifts.
 */
namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
	internal enum FreeSpinsState
	{
		None,
		Ordinary,
		Gifts
	}
}
