/*
 * Fills the reels of every engine with random icon ids from 2 to 14, because Random.Next excludes
 * its upper bound of 15.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    using System;
    using ZALVETIA.Machines.Slot.MultiEngine;

    internal class Slot162IconEnumeratorComponent : MultiEngineIconEnumeratorComponent
    {
        protected override Func<int, int> GetIconsRandomFunc(int index)
        {
            return (i) => Random.Next(2, 15);
        }
    }
}
