/*
 * Picks the mystery icon id for multi-engine fake reels. It prefers the value from the current
 * spin response and falls back to the start-game response. When neither gives a usable icon, it
 * chooses a random regular icon from the icons config. A separate method returns the configured
 * mystery placeholder id.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FakeReels
{
    public class Slot451MultiEngineMysteryIconProvider : ISlot355MultiEngineMysteryIconProvider
    {
        private readonly IResponseProvider<Slot451MaasSpinModel> _maasSpinResponseProvider;
        private readonly IResponseProvider<Slot451MaasStartGameModel> _maasStartGameResponseProvider;
        private readonly Slot451IconsConfig _iconsConfig;

        public Slot451MultiEngineMysteryIconProvider(IResponseProvider<Slot451MaasSpinModel> maasSpinResponseProvider, IResponseProvider<Slot451MaasStartGameModel> maasStartGameResponseProvider, Slot451IconsConfig iconsConfig)
        {
            _maasSpinResponseProvider = maasSpinResponseProvider;
            _maasStartGameResponseProvider = maasStartGameResponseProvider;
            _iconsConfig = iconsConfig;
        }

        public int GetMysteryIcon()
        {
            // The start-game value is used when the spin Current is null or its MysteryIcon is
            // null. In that case the start-game Current must be non-null, or this line throws.
            var mysteryIcon = _maasSpinResponseProvider.Current?.MysteryIcon ?? _maasStartGameResponseProvider.Current.MysteryIcon;
            // A missing icon and an IconId of 0 both mean "pick a random RegularIcons entry", so
            // spin IconId 7 gives 7, while IconId 0 gives a random regular icon.
            return mysteryIcon is null
                ? RandomUtils.RandomElement(_iconsConfig.RegularIcons)
                : mysteryIcon.IconId == 0
                    ? RandomUtils.RandomElement(_iconsConfig.RegularIcons)
                    : mysteryIcon.IconId;
        }

        public int GetMysteryIconPlaceholder() => _iconsConfig.MysteryIcon;
    }
}
