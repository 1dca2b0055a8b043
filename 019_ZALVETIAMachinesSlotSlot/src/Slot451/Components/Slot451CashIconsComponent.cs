/*
 * Builds the cash-icon pay table from the current start-game response, takes the bet manager from
 * the machine environment, and then hands over to the base component to set up the cash icons.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using PayTableItem = ReelsEngine.BaseGame.ReelNetAPI.PayTableItem;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Components
{
	public class Slot451CashIconsComponent : CashIconsComponent
	{
		private readonly IResponseProvider<Slot451MaasStartGameModel> _startGameResponseProvider;

		public Slot451CashIconsComponent(ICashIconsController cashIconsController, IList<int> cashIconIds, IResponseProvider<Slot451MaasStartGameModel> startGameResponseProvider) : base(cashIconsController, cashIconIds)
		{
			_startGameResponseProvider = startGameResponseProvider;
		}

		/// <summary>
		/// PayTable and BetManager are both assigned before InitializeCashIcons is called. The
		/// start-game response must already be current here, because a null Current throws on the
		/// PayTable access.
		/// </summary>
		public override void Initialize()
		{
			// Keys the table by item id. ToDictionary throws if two pay-table entries share an id.
			PayTable = _startGameResponseProvider.Current.PayTable.Select(x =>
                new PayTableItem(
                    x.id,
                    x.name,
                    x.prizes.Select(a => (int)a).ToList())).ToDictionary(x => x.Id);
			BetManager = MachineEnvironment.BetManager;
			InitializeCashIcons();
		}
	}
}
