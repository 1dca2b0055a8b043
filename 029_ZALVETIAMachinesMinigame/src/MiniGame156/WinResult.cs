/*
 * Maps level values 1 to 4 to the mini, minor, major and mega tiers with ids 0 to 3, and -5 to a
 * double with id 4. Any other value throws ArgumentException, and the ids serve as counter
 * indices.
 */
using System;

namespace ZALVETIA.Machines.Minigame.MiniGame156
{
	class WinResult : IMiniGameWinResult
	{
		private WinResult(int id, string name)
		{
			Id = id;
			Name = name;
		}

		public int Id { get; }
		public string Name { get; }

		public static WinResult Parse(long value)
		{
			switch (value)
			{
				case 1:
					return new WinResult(0, "mini");
				case 2:
					return new WinResult(1, "minor");
				case 3:
					return new WinResult(2, "major");
				case 4:
					return new WinResult(3, "mega");
				case -5:
					return new WinResult(4, "double");
			}

			throw new ArgumentException();
		}
	}
}
