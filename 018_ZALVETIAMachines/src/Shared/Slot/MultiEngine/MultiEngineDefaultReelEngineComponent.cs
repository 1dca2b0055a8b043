using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine
{
    /// <summary>
    /// Makes an engine of a multi-engine slot the slot's engine (the one the reels game plays and the active one),
    /// with its reels config and icon enumerator; after the multi-engine reel engine component.
    /// </summary>
    public class MultiEngineDefaultReelEngineComponent : EnvironmentComponent
    {
        private readonly int _engineIndex;

        public MultiEngineDefaultReelEngineComponent(int engineIndex = 0)
        {
            _engineIndex = engineIndex;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            var environment = (MultiEngineMachineEnvironment)MachineEnvironment;
            environment.MultiReelEngines.ActiveEngineIndex = _engineIndex;
            environment.ReelEngine = environment.MultiReelEngines.ReelEngines[_engineIndex];
            environment.ReelConfig = environment.MultiReelsConfigs[_engineIndex];
            environment.IconEnumerator = environment.MultiIconEnumerators[_engineIndex];
        }
    }
}
