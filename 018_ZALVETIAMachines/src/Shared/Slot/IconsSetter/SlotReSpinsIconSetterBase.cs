using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.SlotMode;

namespace ZALVETIA.Machines.Shared.Slot.IconsSetter
{
    /// <summary>
    /// A re-spins' icon setter over the engines of its mode, each engine one row of reels; the machine says which
    /// engine and reel a cell is.
    /// </summary>
    public abstract class SlotReSpinsIconSetterBase : ISlotReSpinsIconSetter
    {
        protected SlotReSpinsIconSetterBase(int emptyIconId, ISlotModeEnginesProvider modeEnginesProvider)
        {
            EmptyIconId = emptyIconId;
            ModeEnginesProvider = modeEnginesProvider;
        }

        protected int EmptyIconId { get; }

        protected ISlotModeEnginesProvider ModeEnginesProvider { get; }

        public abstract void SetEmptyIconByPosition(IconIndex iconIndex);

        /// <summary>Every cell of the mode's engines shows the empty icon (the re-spins' grid as they begin).</summary>
        public void SetEmptyReSpinsIcons()
        {
            foreach (var engine in ModeEnginesProvider.ReelEngines)
            {
                for (var reel = 0; reel < engine.InternalConfig.ReelCount; reel++)
                {
                    SetIconForEngine(engine, reel, EmptyIconId);
                }
            }
        }

        /// <summary>The icon the engine's reel stopped on (its one row) becomes the one given.</summary>
        protected void SetIconForEngine(IReelEngine engine, int reel, int iconId)
        {
            var entity = engine.GetStopedEntity(reel);
            if (entity != null)
            {
                engine.EntityComponents.DrawableIndex.Set(entity, iconId);
            }
        }
    }
}
