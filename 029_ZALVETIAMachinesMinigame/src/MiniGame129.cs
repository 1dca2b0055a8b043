/*
 * Reuses the MiniGame111 behaviour with a pick count of 6 and with total wins cut to whole
 * numbers.
 */
using System;
using Slots.Common.Machines;
using Slots.Common.Plugin;

// ReSharper disable once CheckNamespace

namespace ZALVETIA.Machines.Minigame
{
	// ReSharper disable once UnusedMember.Global
	public class MiniGame129 : MiniGame111
	{
		#region Properties

		protected override int PickCount => 6;

		#endregion

		#region Constructors

		// ReSharper disable once InconsistentNaming
		public MiniGame129(
			IGameService gameService,
			MinigameStartParams startParams,
			Slots.Common.SlotsGame game,
			int minigameId = 129)
			: base(gameService, startParams, game, minigameId)
		{
		}

		#endregion

		#region Protected

		protected override double FormatTotalWin(double totalWin)
		{
			// Math.Truncate drops the fraction toward zero, so 12.75 becomes 12.
			return Math.Truncate(totalWin);
		}

		#endregion
	}
}
