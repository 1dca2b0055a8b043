using System.Collections.Generic;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild
{
    /// <summary>Finds where the given icons stand on the reels of the spin's result.</summary>
    public interface IIconsFinder
    {
        void Initialize(MachineEnvironment machineEnvironment);

        IList<IconIndex> FindIcons(params int[] icons);
    }
}
