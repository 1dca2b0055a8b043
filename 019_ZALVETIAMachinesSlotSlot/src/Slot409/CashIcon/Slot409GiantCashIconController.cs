/*
 * Applies the giant cash icon's multiplier through the shared cash icons controller. It asks the
 * giant icon provider for the icon id at the giant icon's grid position and for the multiplier,
 * which is the configured giant icon size. It pairs them with the bet feature value divided by the
 * start model's bet multiplier.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.CashIcon
{
    public class Slot409GiantCashIconController
    {
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;
        private readonly Slot409GiantCashIconProvider _cashIconProvider;
        private readonly GameFeatureManager _featureManager;
        private readonly ICashIconsController _cashIconsController;

        public Slot409GiantCashIconController(IResponseProvider<Slot409MaasStartGameModel> startModel,
            Slot409GiantCashIconProvider cashIconProvider,
            GameFeatureManager featureManager,
            ICashIconsController cashIconsController)
        {
            _startModel = startModel;
            _cashIconProvider = cashIconProvider;
            _featureManager = featureManager;
            _cashIconsController = cashIconsController;
        }

        public void ApplyMultiplier()
        {
            // The id comes from the current spin response, so this must run after that response is
            // set; it is sent as a one-item list.
            var iconId = _cashIconProvider.GetCashIconId();
            _cashIconsController.ApplyMultiplier(new List<int>{iconId}, 
                _featureManager.FeatureValue / _startModel.Current.BetMultiplier,
                _cashIconProvider.GiantIconMultiplier());
        }
    }
}
