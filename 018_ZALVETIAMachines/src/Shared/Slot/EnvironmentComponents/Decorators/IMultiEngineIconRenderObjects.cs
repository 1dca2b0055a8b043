using System.Collections.Generic;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>Where each engine of a multi-engine slot draws its icons and its animated icons, by the engine's index.</summary>
    public interface IMultiEngineIconRenderObjects
    {
        IReadOnlyList<IReelsIconsObject> IconRenderObjects { get; }

        IReadOnlyList<IReelsIconsObject> AnimIconRenderObjects { get; }
    }
}
