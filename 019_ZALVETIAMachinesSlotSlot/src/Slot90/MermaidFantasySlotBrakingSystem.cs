/*
 * A braking system that shifts any reel shorter than the line count down by half of its missing
 * rows, so the reel sits centred.
 */
using System.Collections.ObjectModel;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasySlotBrakingSystem : RhombusSlotBrakingSystem
    {
        public MermaidFantasySlotBrakingSystem(Engine engine,
            InternalReelsConfig internalReelsConfig,
            IReelsConfig reelsConfig,
            ReadOnlyCollection<int> reelsHeight,
            EntityComponentCollection components)
            : base(engine, internalReelsConfig, reelsConfig, reelsHeight, components)
        {
        }

        internal override Vector2D CalculateOffset(int reel)
        {
            // With 7 lines, a 3-cell reel is shifted (7 - 3) / 2.0 = 2 symbol heights. The float
            // divisor keeps half rows, giving 1.5 for a 4-cell reel.
            if (_reelsHeight[reel] < _reelsConfig.LineCount)
                return new Vector2D(0, _internalReelsConfig.SymbolSize.Y * ((_reelsConfig.LineCount - _reelsHeight[reel]) / 2.0f));
            return Vector2D.Zero;
        }
    }
}
