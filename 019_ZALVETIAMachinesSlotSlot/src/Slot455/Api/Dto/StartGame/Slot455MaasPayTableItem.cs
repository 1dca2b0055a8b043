/*
 * Pairs an icon id with a numeric value; start-game responses carry a list of these as ScatIcons.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame
{
	public class Slot455MaasPayTableItem
	{
		public int IconId { get; set; }

		public double Value { get; set; }
	}
}
