/*
 * Chooses the symbol that replaces mystery icons on the fake reels. It uses the mystery icon id
 * from the spin response, or else from the start-game response. If there is none, or the id equals
 * its type's default, it draws a random regular icon. The placeholder that gets replaced is the
 * configured MysteryIconId.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.FakeReels
{
    public class Slot424MultiEngineMysteryIconProvider : ISlot355MultiEngineMysteryIconProvider
    {
        private readonly Slot424IconsConfig _iconsConfig;
        private readonly IResponseProvider<Slot424MaasSpinModel> _maasSpinResponseProvider;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _maasStartGameResponseProvider;

        public Slot424MultiEngineMysteryIconProvider(IResponseProvider<Slot424MaasSpinModel> maasSpinResponseProvider, IResponseProvider<Slot424MaasStartGameModel> maasStartGameResponseProvider, Slot424IconsConfig iconsConfig)
        {
            _maasSpinResponseProvider = maasSpinResponseProvider;
            _maasStartGameResponseProvider = maasStartGameResponseProvider;
            _iconsConfig = iconsConfig;
        }

        public int GetMysteryIcon()
        {
            // If a spin response exists but its MysteryIcon is null, the start-game response's
            // MysteryIcon is used.
            var mysteryIcon = _maasSpinResponseProvider.Current?.MysteryIcon ?? _maasStartGameResponseProvider.Current.MysteryIcon;

            if (mysteryIcon == null)
            {
                return RandomUtils.RandomElement(_iconsConfig.RegularIcons);
            }

            // A default id is treated like a missing one, so each call can return a different
            // random regular icon.
            return mysteryIcon.IconId == default ? RandomUtils.RandomElement(_iconsConfig.RegularIcons) : mysteryIcon.IconId;
        }

        public int GetMysteryIconPlaceholder()
        {
            return _iconsConfig.MysteryIconId;
        }
    }
}
