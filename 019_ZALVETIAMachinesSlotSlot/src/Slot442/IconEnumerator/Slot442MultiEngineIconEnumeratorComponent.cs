using System;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.IconEnumerator
{
    /// <summary>
    /// The machine's icon enumerators, one an engine: the regular engine's as the slot's
    /// parameters lay it out; the re-spins' cell engines fill a cell with one of the regular icons, picked at random.
    /// </summary>
    public class Slot442MultiEngineIconEnumeratorComponent : MultiEngineIconEnumeratorComponent
    {
        private readonly Slot442MainConfig _mainConfig;

        public Slot442MultiEngineIconEnumeratorComponent(Slot442MainConfig mainConfig)
        {
            _mainConfig = mainConfig;
        }

        protected override Func<int, int> GetIconsRandomFunc(int index)
        {
            var regularIcons = _mainConfig.Icons?.RegularIcons;
            if (index == _mainConfig.ParamsConfig?.RegularEngineIndex || regularIcons == null || regularIcons.Count == 0)
                return base.GetIconsRandomFunc(index);

            return reel => regularIcons[Random.Next(regularIcons.Count)];
        }
    }
}
