using System.Collections.Generic;
using ZALVETIA.Machines.Slot.MultiEngine;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot164
{
    /// <summary>
    /// Machine 164's game state machine's component: each answer is split over the engines as a multi-engine slot's, and
    /// an engine that the shared storage's active engines (the slots' switch's) leave out plays none of it (the free
    /// spins' slots the wheel did not open).
    /// </summary>
    internal class Slot164GameStateMachineComponent : MultiEngineGameStateMachineComponent
    {
        private readonly List<int> _activeEngines;

        public Slot164GameStateMachineComponent(List<int> activeEngines)
        {
            _activeEngines = activeEngines;
        }

        protected override void UpdateOnResponseReceived(SpinResponse response)
        {
            base.UpdateOnResponseReceived(response);
            var isActiveEngines = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiResponseHolder.IsActiveEngines;
            for (var engine = 0; engine < isActiveEngines.Count; engine++)
            {
                isActiveEngines[engine] &= _activeEngines.Contains(engine);
            }
        }
    }
}
