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

        /// <summary>The icon the engine's reel stopped on (its one row) becomes the one given.</summary>
        protected void SetIconForEngine(IReelEngine engine, int reel, int iconId)
        {
            var entity = engine.GetStopedEntity(reel, 0);
            if (entity != null)
            {
                engine.EntityComponents.DrawableIndex.Set(entity, iconId);
            }
        }
    }
}
