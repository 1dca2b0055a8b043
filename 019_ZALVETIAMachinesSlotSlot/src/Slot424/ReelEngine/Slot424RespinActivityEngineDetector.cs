/*
 * Reports a re-spin engine as active only when the shared re-spin condition holds and
 * Slot424EngineActivator turned this engine on in its latest ActivateRespinEngines.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine
{
    public class Slot424RespinActivityEngineDetector : IActivityEngineDetector
    {
        private readonly int _engineIndex;
        private Slot424EngineActivator _slot424EngineActivator;
        private readonly ActivityConditionEngineAdapter _reSpinDetector;

        public Slot424RespinActivityEngineDetector(int engineIndex, 
            ActivityConditionEngineAdapter reSpinDetector, Slot424EngineActivator slot424EngineActivator)
        {
            _engineIndex = engineIndex;
            _reSpinDetector = reSpinDetector;
            _slot424EngineActivator = slot424EngineActivator;
        }

        public bool IsActive(List<List<int>> viewReels, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
            // The activator's dictionary is read only when the condition is true. Once
            // DeactivateAllEngines clears it, this detector reports false.
            return _reSpinDetector.IsActive(viewReels, current, previous) &&
                   _slot424EngineActivator.ActiveReSpinEngineIndexes.ContainsKey(_engineIndex);
        }
    }
}
