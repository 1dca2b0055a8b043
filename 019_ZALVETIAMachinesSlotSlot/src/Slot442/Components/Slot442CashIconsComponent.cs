/*
 * Registers cash icon prices with the cash icons controller from two sources: the fake reels pay
 * table in the main config, and the initial icon values of the current Slot442 spin response.
 * Initialize builds PayTable, takes the bet manager from the machine environment, registers every
 * pay-table icon and then updates the icons. InitializeAndUpdateIcons instead registers the
 * response values and passes the bet's feature value to the controller. Prices arrive in
 * hundredths and are divided by 100 before they are registered.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Shared;
using Slots.Common.API.Model.Machine;
using PayTableItem = ReelsEngine.BaseGame.ReelNetAPI.PayTableItem;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Components
{
    public class Slot442CashIconsComponent : CashIconsComponent
    {
        private readonly IResponseProvider<Slot442MaasSpinModel> _spinResponseProvider;
        private readonly Slot442MainConfig _mainConfig;

        public Slot442CashIconsComponent(
            ICashIconsController cashIconsController,
            IList<int> cashIconIds,
            IResponseProvider<Slot442MaasSpinModel> spinResponseProvider,
            Slot442MainConfig mainConfig)
            : base(cashIconsController, cashIconIds)
        {
            _spinResponseProvider = spinResponseProvider;
            _mainConfig = mainConfig;
        }

        public override void Initialize()
        {
            // ToDictionary keys the pay table by item Id, so two config entries with the same id
            // throw here.
            PayTable = _mainConfig.FakeReelsConfig.PayTable.Select(x => new PayTableItem(x.id, x.name, x.prizes))
                .ToDictionary(x => x.Id);
            BetManager = MachineEnvironment.BetManager;
            InitializeFakeReelsCashIcons();
            UpdateIcons();
        }

        protected void InitializeAndUpdateIcons()
        {
            InitializeCashIcons();
            CashIconsController.UpdateBet(BetManager.FeatureValue);
        }

        protected override void InitializeCashIcons()
        {
            if (!_spinResponseProvider.Current.InitialIconValues.EmptyIfNull().Any())
            {
                return;
            }
            
            _spinResponseProvider.Current.InitialIconValues.ForEach(cashIconValue =>
            {
                // The drawable index is used as the icon id, and GetIconPrice looks its price up
                // again in the same list.
                InitializeCashIcon(cashIconValue.IconIndex.DrawableIndex,0);
            });
        }

        protected void InitializeFakeReelsCashIcons()
        {
            foreach (var payTableItem in PayTable)
            {
                // Only the first prize of each item is used, and the double cast keeps the
                // fraction: a first prize of 250 registers as 2.5. An item with no prizes makes
                // First throw.
                var price = (double)payTableItem.Value.Prizes.First() / 100;
                CashIconsController.RegisterIcon(MachineEnvironment.IconModel, payTableItem.Key, price);
            }
        }
        protected override void InitializeCashIcon(int iconId, int iconIndex)
        {
            var price = GetIconPrice(iconId);
            CashIconsController.RegisterIcon(MachineEnvironment.IconModel, iconId, price);
        }

        protected override double GetIconPrice(int iconId)
        {
            // If several values share a drawable index, the first one wins; an index with no value
            // is priced 0.
            var cashIconValue = _spinResponseProvider.Current.InitialIconValues.FirstOrDefault(x =>
                x.IconIndex.DrawableIndex == iconId);

            if (cashIconValue == null)
            {
                return 0;
            }
            return cashIconValue.Value / 100;
        }
    }
}
