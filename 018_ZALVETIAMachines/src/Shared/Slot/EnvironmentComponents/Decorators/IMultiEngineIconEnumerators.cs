using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>Each engine's icon enumerator of a multi-engine slot, by the engine's index.</summary>
    public interface IMultiEngineIconEnumerators
    {
        IReadOnlyList<IIconEnumerator> IconEnumerators { get; }
    }
}
