using System.Linq;
using Evtero.Ext.Utils;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels
{
    /// <summary>The mystery icons' face on the fake reels: an icon drawn from the regular reels' icons that are no mystery icon.</summary>
    public class Slot311MysteryIconProvider : ISlot311MysteryIconProvider
    {
        private readonly IGameConfig _gameConfig;
        private readonly Slot311FakeReelsConfig _config;

        public Slot311MysteryIconProvider(IGameConfig gameConfig, Slot311FakeReelsConfig config)
        {
            _gameConfig = gameConfig;
            _config = config;
        }

        public int GetMysteryIcon()
        {
            return _gameConfig.RegularSpinConfig.SpinedReels.SelectMany(reel => reel).Distinct()
                .Where(icon => !_config.MysteryIcons.Contains(icon)).ToList().RandomElement();
        }
    }
}
