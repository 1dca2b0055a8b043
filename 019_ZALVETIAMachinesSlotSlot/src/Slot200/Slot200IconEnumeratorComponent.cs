/*
 * Gives engine 0 random icons and every other engine the constant icon 20, choosing the function
 * by engine index.
 */
using ZALVETIA.Machines.Slot.MultiEngine;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class Slot200IconEnumeratorComponent : MultiEngineIconEnumeratorComponent
    {
        private const int FirstIndexAfterWild = 3;
        private const int AvailableIconsCount = 8;

        private int GetIcon(int index)
        {
            // With Next(8) returning 0 to 7, this yields icon ids 3 to 10.
            return FirstIndexAfterWild + Random.Next(AvailableIconsCount);
        }

        private int GetEmptyIcon(int index)
        {
            return 20;
        }

        protected override Func<int, int> GetIconsRandomFunc(int index)
        {
            if (index == 0)
                return GetIcon;

            return GetEmptyIcon;
        }
    }
}
