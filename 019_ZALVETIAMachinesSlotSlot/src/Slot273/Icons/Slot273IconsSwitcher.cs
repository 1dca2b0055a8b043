using System.Collections.Generic;
using ReelsEngine.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot273.Icons
{
    /// <summary>
    /// Shows the icons given, reel by reel, on an engine's stopped reels (where the engine has no icon at a place, it
    /// is left as it is).
    /// </summary>
    public class Slot273IconsSwitcher
    {
        private readonly IMultiReelEngine _multiReelEngine;

        public Slot273IconsSwitcher(IMultiReelEngine multiReelEngine)
        {
            _multiReelEngine = multiReelEngine;
        }

        public void SetCurrentIconsForEngine(int engineIndex, List<List<int>> icons)
        {
            var engine = _multiReelEngine.ReelEngines[engineIndex];
            var index = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            for (var reel = 0; reel < icons.Count && reel < engine.ReelConfig.ReelCount; reel++)
            {
                for (var line = 0; line < icons[reel].Count && line < engine.ReelConfig.LineCount; line++)
                {
                    engine.GetForceStopedEntity(reel, line)?.Set(index, icons[reel][line]);
                }
            }
        }
    }
}
