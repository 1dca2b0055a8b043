/*
 * Describes one paytable entry: an id, a name and a list of prize values.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame
{
	public class Slot455PaytableItem
	{
		public int id { get; set; }

		public string name { get; set; }

		public List<double> prizes { get; set; }
	}
}
