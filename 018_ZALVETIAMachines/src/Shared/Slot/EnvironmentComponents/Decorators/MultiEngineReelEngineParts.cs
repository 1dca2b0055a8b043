using System;
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>
    /// Each engine's icon enumerator and icon layers, read from the multi-engine reel engine component when asked: the
    /// machines' own reel engine components (424's, 321's) take them while they are being built themselves.
    /// </summary>
    public class MultiEngineReelEngineParts : IMultiEngineIconEnumerators, IMultiEngineIconRenderObjects
    {
        private readonly Lazy<ReelEngineComponentBase> _component;

        public MultiEngineReelEngineParts(Lazy<ReelEngineComponentBase> component)
        {
            _component = component;
        }

        public IReadOnlyList<IIconEnumerator> IconEnumerators => ((IMultiEngineIconEnumerators)_component.Value).IconEnumerators;

        public IReadOnlyList<IReelsIconsObject> IconRenderObjects => ((IMultiEngineIconRenderObjects)_component.Value).IconRenderObjects;

        public IReadOnlyList<IReelsIconsObject> AnimIconRenderObjects => ((IMultiEngineIconRenderObjects)_component.Value).AnimIconRenderObjects;
    }
}
