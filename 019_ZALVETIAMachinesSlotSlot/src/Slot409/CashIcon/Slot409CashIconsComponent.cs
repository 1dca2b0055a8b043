/*
 * Cash icon component that passes the controller and icon ids to its base class and scales the bet
 * it sends by the start model's bet multiplier.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.CashIcon
{
    public class Slot409CashIconsComponent : CashIconsComponent
    {
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;

        public Slot409CashIconsComponent(IResponseProvider<Slot409MaasStartGameModel> startModel,
            ICashIconsController cashIconsController,
            IList<int> cashIconIds) : base(cashIconsController, cashIconIds)
        {
            _startModel = startModel;
        }

        /// <summary>
        /// The start model is read on every update; for a feature value of 1000 and a multiplier of
        /// 10, the controller gets 100.
        /// </summary>
        protected override void UpdateIcons()
        {
            CashIconsController.UpdateBet(BetManager.FeatureValue / _startModel.Current.BetMultiplier);
        }
    }
}
