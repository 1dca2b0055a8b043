using System;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    /// <summary>
    /// Machine 158's icon enumerators: the engine of the large icons (the base game's field) fills its reels from the
    /// large icons, the free spins' fields from the small ones.
    /// </summary>
    internal class Slot158IconEnumeratorComponent : MultiEngineIconEnumeratorComponent
    {
        private readonly int _largeIconsEngineIndex;
        private readonly int[] _largeIconSet;
        private readonly int[] _smallIconSet;

        public Slot158IconEnumeratorComponent(int largeIconsEngineIndex, int[] largeIconSet, int[] smallIconSet)
        {
            _largeIconsEngineIndex = largeIconsEngineIndex;
            _largeIconSet = largeIconSet;
            _smallIconSet = smallIconSet;
        }

        protected override Func<int, int> GetIconsRandomFunc(int index)
        {
            var icons = index == _largeIconsEngineIndex ? _largeIconSet : _smallIconSet;
            return _ => icons[Random.Next(icons.Length)];
        }
    }
}
