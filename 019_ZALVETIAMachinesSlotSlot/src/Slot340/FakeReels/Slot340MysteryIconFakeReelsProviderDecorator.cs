using System.Collections.Generic;
using System.Linq;
using Evtero.Ext.Utils;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot340.FakeReels
{
    /// <summary>
    /// Slot340's fake reels with their mystery icons shown as regular ones: each mystery icon, wherever it stands on an
    /// engine's reels, becomes one icon drawn from its config's replacements, as 409's fake reels replace theirs.
    /// </summary>
    public class Slot340MysteryIconFakeReelsProviderDecorator : IMultiEngineFakeReelsProvider
    {
        private readonly IMultiEngineFakeReelsProvider _provider;
        private readonly ISlot340MysteryReplacementConfig _config;

        public Slot340MysteryIconFakeReelsProviderDecorator(IMultiEngineFakeReelsProvider provider, ISlot340MysteryReplacementConfig config)
        {
            _provider = provider;
            _config = config;
        }

        public List<List<int>> GetFakeReels(int index)
        {
            var replacements = _config.MysteryIcons.ToDictionary(icon => icon, _ => _config.ReplacementIcons.RandomElement());
            return _provider.GetFakeReels(index)
                .Select(reel => reel.Select(icon => replacements.TryGetValue(icon, out var replacement) ? replacement : icon).ToList())
                .ToList();
        }
    }
}
