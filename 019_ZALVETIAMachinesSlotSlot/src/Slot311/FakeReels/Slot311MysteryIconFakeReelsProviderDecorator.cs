/*
 * Wraps another fake reels provider and swaps every icon listed in the config's mystery icons for
 * a single icon from the mystery icon provider, leaving the other icons and the reels' shape as
 * they were.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels
{
    /// <summary>Slot311's fake reels with their mystery icons all showing the one icon its mystery icon provider gives.</summary>
    public class Slot311MysteryIconFakeReelsProviderDecorator : IFakeReelsProvider
    {
        private readonly IFakeReelsProvider _provider;
        private readonly ISlot311MysteryIconProvider _mysteryIconProvider;
        private readonly Slot311FakeReelsConfig _config;

        public Slot311MysteryIconFakeReelsProviderDecorator(IFakeReelsProvider provider, ISlot311MysteryIconProvider mysteryIconProvider,
            Slot311FakeReelsConfig config)
        {
            _provider = provider;
            _mysteryIconProvider = mysteryIconProvider;
            _config = config;
        }

        public List<List<int>> GetFakeReels()
        {
            // Asked once per call, so every mystery cell on every reel of one result shows the
            // same icon; the provider shown draws it at random, so a later call may differ.
            var mysteryIcon = _mysteryIconProvider.GetMysteryIcon();
            return _provider.GetFakeReels()
                .Select(reel => reel.Select(icon => _config.MysteryIcons.Contains(icon) ? mysteryIcon : icon).ToList())
                .ToList();
        }
    }
}
