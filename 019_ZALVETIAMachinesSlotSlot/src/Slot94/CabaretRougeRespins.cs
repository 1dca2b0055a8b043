
/*
 * Respin message types: Start, End and Skip carry no data; Restored carries the view reels
 * returned by a repeated start-game request.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
	public class CabaretRougeRespins
	{
		public class Start { }

		public class End { }

		public class Skip { }

		public class Restored
		{
			public System.Collections.Generic.List<System.Collections.Generic.List<int>> ViewReels { get; private set; }

			public Restored(System.Collections.Generic.List<System.Collections.Generic.List<int>> viewReels)
			{
				ViewReels = viewReels;
			}
		}
	}
}
