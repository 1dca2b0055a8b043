/*
 * Finds every scatter symbol on the current spin grid by searching the spin model's view reels for
 * the configured scatter ids.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic
{
    public class Slot409ScatDataProvider : ISlotIconsDataProvider
    {
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly Slot409IconsConfig _iconsConfig;

        public Slot409ScatDataProvider(IResponseProvider<Slot409MaasSpinModel> spinModel, Slot409IconsConfig iconsConfig)
        {
            _spinModel = spinModel;
            _iconsConfig = iconsConfig;
        }

        public IList<IconIndex> GetIcons()
        {
            // Requires a current spin model, since Current is dereferenced without a null check.
            return _spinModel.Current.ViewReels.Find(_iconsConfig.AllScatIcons);
        }
    }
}
