/*
 * Sets up this slot's cash icons from the start-game response. Initialize copies the response's
 * pay table into a dictionary keyed by item id, takes the bet manager from the machine environment
 * and then runs the shared icon setup. UpdateIcons then gives the controller a bet divided by the
 * response's bet multiplier.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using System.Collections.Generic;
using PayTableItem = ReelsEngine.BaseGame.ReelNetAPI.PayTableItem;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Components
{
    public class Slot424CashIconsComponent : CashIconsComponent
    {
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startGameResponseProvider;

        public Slot424CashIconsComponent(ICashIconsController cashIconsController, IList<int> cashIconIds, IResponseProvider<Slot424MaasStartGameModel> startGameResponseProvider)
            : base(cashIconsController, cashIconIds)
        {
            _startGameResponseProvider = startGameResponseProvider;
        }

        public override void Initialize()
        {
            // ToDictionary throws if two pay table entries share an id.
            PayTable = _startGameResponseProvider.Current.PayTable.Select(x => new PayTableItem(x.id, x.name, x.prizes.Select(a => a).ToList())).ToDictionary(x => x.Id, x => x);

            BetManager = MachineEnvironment.BetManager;
            InitializeCashIcons();
        }

        protected override void UpdateIcons()
        {
            // A FeatureValue of 20 with a BetMultiplier of 10 sends a bet of 2.
            CashIconsController.UpdateBet((double)(BetManager.FeatureValue / _startGameResponseProvider.Current.BetMultiplier));
        }
    }
}
