using System;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot164
{
    /// <summary>
    /// Machine 164's engines' icon enumerators: every engine fills the cells its strips leave with its regular icons, the
    /// scatter (1) left out (the server alone lays it; the regular icons' range, 2 to 12, is invented, as 162's is its own).
    /// </summary>
    internal class Slot164IconEnumeratorComponent : MultiEngineIconEnumeratorComponent
    {
        private const int FirstRegularIconId = 2;
        private const int LastRegularIconId = 12;

        protected override Func<int, int> GetIconsRandomFunc(int index)
        {
            return _ => Random.Next(FirstRegularIconId, LastRegularIconId + 1);
        }
    }
}
