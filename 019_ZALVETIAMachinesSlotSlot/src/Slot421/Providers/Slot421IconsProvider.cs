/*
 * Builds a grid of regular icon ids drawn from the config's RegularIcons: one inner list per reel,
 * each with LineCount entries.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers
{
    public class Slot421IconsProvider : ISlot421IconsProvider
    {
        private readonly Slot421MainConfig _config;

        public Slot421IconsProvider(Slot421MainConfig config)
        {
            _config = config;
        }

        public List<List<int>> GetRandomGameFieldRegularIcons()
        {
            var result = new List<List<int>>();

            // Example: ReelCount 5 and LineCount 3 give five lists of three ids each, indexed as
            // result[reel][line].
            for (var i = 0; i < _config.ParamsConfig.ReelCount; i++)
            {
                var iconList = new List<int>();

                for (var j = 0; j < _config.ParamsConfig.LineCount; j++)
                {
                    iconList.Add(_config.Icons.RegularIcons.RandomElement());
                }

                result.Add(iconList);
            }

            return result;
        }
    }
}
