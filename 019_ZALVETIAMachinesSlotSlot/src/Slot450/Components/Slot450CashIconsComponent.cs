/*
 * Builds the cash-icon pay table from the start-game response, takes the bet manager from the
 * machine environment, and then hands off to the shared cash-icon setup in the base class. The
 * start-game response must already be present when Initialize runs.
 */
using System.Linq;
using PayTableItem = ReelsEngine.BaseGame.ReelNetAPI.PayTableItem;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Components
{
    public class Slot450CashIconsComponent : CashIconsComponent
    {
        private readonly IResponseProvider<Slot450MaasStartGameModel> _startGameResponseProvider;

        public Slot450CashIconsComponent(ICashIconsController cashIconsController,
            System.Collections.Generic.IList<int> cashIconIds,
            IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider) : base(cashIconsController,
            cashIconIds)
        {
            _startGameResponseProvider = startGameResponseProvider;
        }

        public override void Initialize()
        {
            // Each pay-table entry becomes a PayTableItem keyed by its id, with every prize cast
            // to int. ToDictionary throws if two entries share an id.
            PayTable = _startGameResponseProvider.Current.PayTable
                .Select(x => new PayTableItem(x.id, x.name, x.prizes.Select(a=> (int)a).ToList())).ToDictionary(x => x.Id);
            BetManager = MachineEnvironment.BetManager;

            InitializeCashIcons();
        }
    }
}
