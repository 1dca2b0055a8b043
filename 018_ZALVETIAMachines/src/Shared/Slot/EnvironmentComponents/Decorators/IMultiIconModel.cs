using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>Each engine's icon model of a multi-engine slot, by the engine's index.</summary>
    public interface IMultiIconModel
    {
        IReadOnlyList<IIconModel> IconModels { get; }
    }
}
