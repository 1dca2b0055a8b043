using System.Collections.Generic;
using Evtero.Ext.Utils;
using ReelsEngine.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;

namespace ZALVETIA.Machines.Shared.Slot.TopTapesReplacer
{
    /// <summary>
    /// Fills the top row of each engine of a multi-engine slot with random icons of those given (as Slot414's replacer
    /// fills its free spins' engine with its high icons).
    /// </summary>
    public class MultiEngineTopTapesReplacer : IMultiEngineTopTapesReplacer
    {
        private readonly IMultiReelEngine _multiReelEngine;

        public MultiEngineTopTapesReplacer(IMultiReelEngine multiReelEngine)
        {
            _multiReelEngine = multiReelEngine;
        }

        public void ReplaceTopTapes(IList<int> icons)
        {
            if (icons == null || icons.Count == 0)
                return;
            foreach (var engine in _multiReelEngine.ReelEngines)
            {
                var index = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                for (var reel = 0; reel < engine.ReelConfig.ReelCount; reel++)
                {
                    engine.GetForceStopedEntity(reel, 0)?.Set(index, icons.RandomElement());
                }
            }
        }
    }
}
