using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.ReelEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine
{
    /// <summary>
    /// Builds every engine as a Slot355 reel engine from the per-index configs and starts it
    /// active.
    /// </summary>
    internal class Slot424MultiEngineReelEngineComponent : MultiEngineReelEngineComponent
    {
        private readonly bool _fixFirstLineShift;
        private readonly IMultiIconModel _multiIconModel;
        private readonly IMultiReelsConfigs _reelsConfigs;
        private readonly IMultiEngineIconEnumerators _iconEnumerators;
        private readonly IMultiEngineIconRenderObjects _iconRenderObjects;

        public Slot424MultiEngineReelEngineComponent(bool fixFirstLineShift,
            IMultiIconModel multiIconModel, IMultiReelsConfigs reelsConfigs,
            IMultiEngineIconEnumerators iconEnumerators, IMultiEngineIconRenderObjects iconRenderObjects) 
            : base(fixFirstLineShift)
        {
            _fixFirstLineShift = fixFirstLineShift;
            _multiIconModel = multiIconModel;
            _reelsConfigs = reelsConfigs;
            _iconEnumerators = iconEnumerators;
            _iconRenderObjects = iconRenderObjects;
        }

        /// <summary>
        /// Once all are made, each engine plays as its detector found it on the start (the enumerator's activity of the
        /// start's engines: the start's reel heights' engines, none of the re-spins' cells outside re-spins); the dynamic
        /// engines' processor and the re-spins' activator switch them from there.
        /// </summary>
        protected override ReelsEngine.ReelEngine CreateReelEngine()
        {
            var slotEngine = base.CreateReelEngine();
            var isActiveEngines = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiResponseHolder.IsActiveEngines;
            for (var i = 0; i < ReelEngines.Count; i++)
                ReelEngines[i].Active = isActiveEngines[i];
            return slotEngine;
        }

        protected override ZALVETIA.Machines.Core.ReelEngine CreateReelEngine(int index, MultiEngineMachineEnvironment environment)
        {
            var reelEngine = new Slot355ReelEngine(Game, _iconRenderObjects.IconRenderObjects[index],
                _iconRenderObjects.AnimIconRenderObjects[index], _multiIconModel.IconModels[index],
                _reelsConfigs.ReelsConfigs[index], _iconEnumerators.IconEnumerators[index], _fixFirstLineShift);
            // Initialize runs before the engine is marked active so it is never active
            // uninitialised.
            reelEngine.Initialize();
            reelEngine.Active = true;
            
            return reelEngine;
        }
    }
}
