/*
 * Braking system for reels of differing heights, centring each reel vertically by offsetting it
 * half the missing rows.
 */
using System.Collections.ObjectModel;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;

namespace ZALVETIA.Machines.Slot.Slot.Slot143
{
    internal class Slot143BrakingSystem : RhombusSlotBrakingSystem
    {
        public Slot143BrakingSystem(Engine engine, InternalReelsConfig internalReelsConfig, IReelsConfig reelsConfig,
            ReadOnlyCollection<int> reelsHeight, EntityComponentCollection components) : base(engine, internalReelsConfig,
            reelsConfig, reelsHeight, components)
        {
        }

        internal override Vector2D CalculateOffset(int reel)
        {
            // With LineCount 5, a reel of height 3 and symbol height 100, Y is -100 * ((5 - 3) *
            // 0.5) = -100. A full-height reel gets 0.
            return new Vector2D(0, -_internalReelsConfig.SymbolSize.Y*((_reelsConfig.LineCount-_reelsHeight[reel])*0.5f));
        }
    }
}
