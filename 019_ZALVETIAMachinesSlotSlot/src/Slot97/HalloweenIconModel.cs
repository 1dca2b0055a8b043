/*
 * Swaps regular icons for their wild versions while a magic-orb free-spin mode is on. The
 * constructor builds a map from each regular icon to its wild counterpart once. Icon then checks
 * that map on every request, but only while IsMagicOrbFsMode is set. Icon counts and sounds are
 * always taken from the wrapped model unchanged, and the flag itself is set from outside.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenIconModel : IIconModel
    {
        private readonly IIconModel _baseModel;
        private readonly Dictionary<int, int> _wildIconMap;

        public bool IsMagicOrbFsMode { get; set; } = false;

        public HalloweenIconModel(List<IconDescr> wildIcons, List<Symbol> superSymbols, SymbolIconModel baseModel)
        {
            _baseModel = baseModel;
            _wildIconMap = new Dictionary<int, int>(wildIcons.Count);
            foreach (var wild in wildIcons)
            {
                // The regular icon a wild replaces is the wild's index minus 10; for example, wild
                // 15 stands for regular icon 5.
                var regularIcon = wild.IconIndex - 10;
                var realSymbol = superSymbols.FirstOrDefault(x => x.Index == regularIcon);
                // When the regular icon exists as a super symbol, both map sides use ComplexIndex
                // values; if the wild has no super symbol entry, nothing is mapped for it.
                if (realSymbol != null)
                {
                    var superSymbol = superSymbols.FirstOrDefault(x => x.Index == wild.IconIndex);
                    if (superSymbol != null)
                    {
                        _wildIconMap[realSymbol.ComplexIndex] = superSymbol.ComplexIndex;
                    }
                }
                else
                {
                    // A later wild with the same regular index overwrites the earlier mapping.
                    _wildIconMap[regularIcon] = wild.IconIndex;
                }
            }
        }

        public int IconCount(int reelIndex)
        {
            return _baseModel.IconCount(reelIndex);
        }

        public GameComponent Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            // Only the drawn icon is remapped; GetIconSound still uses the index it is given.
            if (IsMagicOrbFsMode && _wildIconMap.TryGetValue(iconIndex, out int wildIconIndex))
                iconIndex = wildIconIndex;

            return _baseModel.Icon(iconIndex, animated, reelIndex);
        }

        public ReelsEngine.V2ToV3Migration.ISoundPlayerWrapper GetIconSound(int iconIndex)
        {
            return _baseModel.GetIconSound(iconIndex);
        }
    }
}
