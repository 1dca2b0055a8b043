using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;

namespace ZALVETIA.Machines.Shared.Slot.Components.CashIcons
{
    /// <summary>
    /// Registers the machine's cash icons with their prices from the pay table (the start's, unless the machine reads
    /// its own) as the slot starts, and shows what they pay at the bet, again as the bet changes.
    /// </summary>
    public class CashIconsComponent : ListenerSlotComponent, IListener<BetChanged>
    {
        public CashIconsComponent(ICashIconsController cashIconsController, IList<int> cashIconIds)
        {
            CashIconsController = cashIconsController;
            CashIconIds = cashIconIds;
        }

        protected ICashIconsController CashIconsController { get; }

        protected IList<int> CashIconIds { get; }

        protected IReadOnlyDictionary<int, PayTableItem> PayTable { get; set; }

        protected GameFeatureManager BetManager { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            PayTable = MachineEnvironment.ResponseWrapper?.REStartGameResponse?.Paytable;
            BetManager = MachineEnvironment.BetManager;
            InitializeCashIcons();
        }

        public void Handle(BetChanged message)
        {
            if (BetManager != null)
            {
                UpdateIcons();
            }
        }

        protected virtual void InitializeCashIcons()
        {
            for (var index = 0; index < CashIconIds.Count; index++)
            {
                InitializeCashIcon(CashIconIds[index], index);
            }
            UpdateIcons();
        }

        protected virtual void InitializeCashIcon(int iconId, int iconIndex)
        {
            CashIconsController.RegisterIcon(MachineEnvironment.IconModel, iconId, GetIconPrice(iconId));
        }

        /// <summary>The icon's price: its first prize in the pay table, 0 where the table has none.</summary>
        protected virtual double GetIconPrice(int iconId)
        {
            return PayTable != null && PayTable.TryGetValue(iconId, out var item) && item.Prizes?.Count > 0 ? item.Prizes[0] : 0;
        }

        protected virtual void UpdateIcons()
        {
            CashIconsController.UpdateBet(BetManager.FeatureValue);
        }
    }
}
