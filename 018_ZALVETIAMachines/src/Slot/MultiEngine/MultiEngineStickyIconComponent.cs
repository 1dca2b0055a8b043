using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The base of the sticky icons of a slot of several reel engines (158's sticky and fixed wilds, 200's and 212's
    /// sticky icons): the engines it is given stay as they are (static), the others (rotating) lose their sticky icons
    /// as the slot closes. Machines place the icons themselves.
    /// </summary>
    public class MultiEngineStickyIconComponent : EnvironmentComponent
    {
        private readonly int[] _staticEngineIndexes;

        public MultiEngineStickyIconComponent(params int[] staticEngineIndexes)
        {
            _staticEngineIndexes = staticEngineIndexes ?? new int[0];
        }

        protected MultiEngineMachineEnvironment MultiEnviroment => MachineEnvironment as MultiEngineMachineEnvironment;

        /// <summary>The engines not named static, in their order.</summary>
        protected IEnumerable<ReelEngine> RotationReelEngines =>
            MultiEnviroment.MultiReelEngines.ReelEngines.Where((engine, index) => !_staticEngineIndexes.Contains(index));

        public override void Deinitialize()
        {
            foreach (var engine in RotationReelEngines)
            {
                engine.EntitiesEngine.RemoveAllStickyIconEntities();
            }

            base.Deinitialize();
        }
    }
}
