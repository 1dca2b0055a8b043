using System;
using System.Linq;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot119
{
    /// <summary>
    /// The engines' icon enumerators of machine 119's family: the first engine (the regular spins' slot) fills its cells
    /// from the regular spins' fake icons, the free spins' engines from the free spins' ones, the free spins' wild left
    /// out of both (the server alone lays it).
    /// </summary>
    public class Slot119IconEnumeratorComponent : MultiEngineIconEnumeratorComponent
    {
        private readonly int[] _regularSpinFakeIcons;
        private readonly int[] _freeSpinsFakeIcons;

        public Slot119IconEnumeratorComponent(int[] regularSpinFakeIcons, int[] freeSpinsFakeIcons, int freeSpinsWildIconId)
        {
            _regularSpinFakeIcons = regularSpinFakeIcons.Where(icon => icon != freeSpinsWildIconId).ToArray();
            _freeSpinsFakeIcons = freeSpinsFakeIcons.Where(icon => icon != freeSpinsWildIconId).ToArray();
        }

        protected override Func<int, int> GetIconsRandomFunc(int index)
        {
            var icons = index == 0 ? _regularSpinFakeIcons : _freeSpinsFakeIcons;
            return _ => icons[Random.Next(icons.Length)];
        }
    }
}
