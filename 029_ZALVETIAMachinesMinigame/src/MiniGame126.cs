using Slots.Common.Machines;
using Slots.Common.Plugin;

// ReSharper disable once CheckNamespace

namespace ZALVETIA.Machines.Minigame
{
	// ReSharper disable once UnusedMember.Global
	public class MiniGame126 : MiniGame111
	{
		#region Constructors

		// ReSharper disable once InconsistentNaming
		public MiniGame126(IGameService gameService, MinigameStartParams startParams, Slots.Common.SlotsGame game)
			: base(gameService, startParams, game, 126)
		{
		}

		#endregion
	}
}
