/*
 * Chooses the cheat names for a reel from the main config. A missing or empty entry yields only
 * the default cheat. A list that contains the re-spin cheat yields only ReSpinCheat while re-spins
 * remain. Any other list is returned as configured.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Providers.ReSpins;
using ZALVETIA.Machines.Shared.Slot.CheatArea.Conventions;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using Evtero.Ext;
using Slots.Common.Network.ApiRequests;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Cheats
{
    public class Slot442MaasReelCheatNameConventions : IReelCheatNameConventions
    {
        private readonly IReSpinsCountProvider _reSpinsCountProvider;
        private readonly Slot442MainConfig _mainConfig;

        public Slot442MaasReelCheatNameConventions(IReSpinsCountProvider reSpinsCountProvider,
            Slot442MainConfig mainConfig)
        {
            _reSpinsCountProvider = reSpinsCountProvider;
            _mainConfig = mainConfig;
        }

        public List<string> GetCheatsForReel(int reelIndex)
        {
            _mainConfig.CheatsConfig.ReelCheats.TryGetValue(reelIndex, out var cheats);
            if (cheats == null || !cheats.Any())
            {
                return new List<string>
                {
                    ApiRequest.MaasCheat.Default.Value()
                };
            }

            // For example, a config of [ReSpin] with ReSpinsCount 2 gives [ReSpinCheat], while a
            // count of 0 returns the configured list.
            if (cheats.Any(x => x == ApiRequest.MaasCheat.ReSpin.Value()) && _reSpinsCountProvider.ReSpinsCount > 0)
            {
                return new List<string>
                {
                    ApiRequest.MaasCheat.ReSpinCheat.Value()
                };
            }

            // This returns the config's own list instance, so changes made by the caller alter the
            // config.
            return cheats;
        }
    }
}
