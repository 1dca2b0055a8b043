/*
 * Defines the Slot451 jackpot wheel's timing, speed and direction settings, and its eight sectors,
 * each holding a jackpot type, multiplier, server id and icon id. The constructor fills a lookup
 * from icon id to server id using those sectors, so the lookup always agrees with
 * JackpotWheelSectors as it stands when the object is built. The wheel facade reads both the
 * sector list and the lookup: the list to build sectors and pick a stop target, the lookup to find
 * the node that plays the win.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Slot.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Wheel
{
	public class Slot451WheelConfig : IWheelConfig
	{
		public int PreIdleAccelerateDuration { get; set; }
		public int IconAnticipationDelay { get; set; } = 500;
		public int SingleProcessDelay { get; set; } = 200;
		public int UpdateTotalWinDelay { get; set; } = 100;
		public int WheelStopToWinDelay { get; set; } = 3000;
		public int AccelerateDuration { get; set; } = 1300;
		public int RotationDuration { get; set; } = 500;
		public int DecelerateDuration { get; set; } = 1500;
		public float RotationsPerSecond { get; set; } = 0.8f;
		public float StopDistance { get; set; } = .5f;
		public WheelDirection Direction { get; set; } = WheelDirection.Left;
		public float DecelerationFactor { get; set; } = 0.25f;
		public float IdleRotationsPerSecond { get; set; } = 0.6f;
		public int WinAnimationDuration { get; set; } = 2000;
		/// <summary>
		/// Sectors 1 and 5 share ServerId 6 and IconId 62, so one icon id can match two sectors,
		/// and the first match in list order is the one that gets chosen.
		/// </summary>
		public IList<Slot451WheelSectorItem> JackpotWheelSectors { get; set; } = new List<Slot451WheelSectorItem>
		{
			new Slot451WheelSectorItem { SectorIndex = 0, JackpotType = NamedJackpot.Grand, MultiplierValue = 1, ServerId = 0, IconId = 56 },
			new Slot451WheelSectorItem { SectorIndex = 1, JackpotType = NamedJackpot.Super, MultiplierValue = 1, ServerId = 6, IconId = 62 },
			new Slot451WheelSectorItem { SectorIndex = 2, JackpotType = NamedJackpot.Major, MultiplierValue = 2, ServerId = 3, IconId = 59 },
			new Slot451WheelSectorItem { SectorIndex = 3, JackpotType = NamedJackpot.Minor, MultiplierValue = 1, ServerId = 4, IconId = 60 },
			new Slot451WheelSectorItem { SectorIndex = 4, JackpotType = NamedJackpot.Grand, MultiplierValue = 2, ServerId = 1, IconId = 57 },
			new Slot451WheelSectorItem { SectorIndex = 5, JackpotType = NamedJackpot.Super, MultiplierValue = 1, ServerId = 6, IconId = 62 },
			new Slot451WheelSectorItem { SectorIndex = 6, JackpotType = NamedJackpot.Major, MultiplierValue = 1, ServerId = 2, IconId = 58 },
			new Slot451WheelSectorItem { SectorIndex = 7, JackpotType = NamedJackpot.Minor, MultiplierValue = 2, ServerId = 5, IconId = 61 }
		};

		/// <summary>
		/// Keys are icon ids and values are server ids, for example 59 maps to 3. It has no setter,
		/// so code outside this class can only change the entries.
		/// </summary>
		public IDictionary<int, int> IconIdByServerId { get; } = new Dictionary<int, int>
		{
			{ 56, 0 },
			{ 62, 6 },
			{ 59, 3 },
			{ 60, 4 },
			{ 57, 1 },
			{ 58, 2 },
			{ 61, 5 }
		};

		public Slot451WheelConfig()
		{
			// Each sector writes its own pair, overwriting any seeded value. The repeated icon 62
			// writes 6 twice with no effect, and a changed sector list replaces the seeded pairs
			// for any icon ids it contains.
			foreach (var sectorItem in JackpotWheelSectors)
			{
				IconIdByServerId[sectorItem.IconId] = sectorItem.ServerId;
			}
		}
	}
}
