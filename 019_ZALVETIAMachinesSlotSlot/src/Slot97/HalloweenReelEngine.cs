/*
 * Builds the reel entities with a row layout in which rows hidden above the reels get negative
 * keys. For each reel, one entity is created per line from the bottom line upward. Each gets a
 * position, an initial icon, its reel, row and enumeration index, and is cached by reel and row.
 * After all reels, one more entity holding an empty set of process animations is registered.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Components;

using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenReelEngine : ReelEngine
    {
        public HalloweenReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift) 
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }

        protected override void CreateEntities()
        {
            for (var reelIndex = 0; reelIndex < InternalConfig.ReelCount; ++reelIndex)
            {
                // The bottom row is LineCount minus the rows covered by the vertical offset, minus
                // one more. For example, LineCount 5, Offset.Y -200 and SymbolSize.Y 100 give 5 -
                // 3 = 2, and the loop then assigns rows 2, 1, 0, -1 and -2.
                var y = InternalConfig.LineCount - (int)(Math.Abs(InternalConfig.Offset.Y)/InternalConfig.SymbolSize.Y + 1f);
                for (var lineIndex = InternalConfig.LineCount - 1; lineIndex >= 0; --lineIndex)
                {
                    var entity = new Entity(EntitiesEngine);
                    // X is rounded up to a whole unit and includes the horizontal offset, while Y
                    // is the row times the symbol height with no offset added.
                    entity.AddComponent(ComponentNames.Position,
                        new Vector2D((float)Math.Ceiling(reelIndex*InternalConfig.SymbolSize.X + InternalConfig.Offset.X), (y)*InternalConfig.SymbolSize.Y));
                    // Enumeration runs opposite to lineIndex: the first entity created, at
                    // lineIndex LineCount - 1, gets 0.
                    var enumerationIndex = (uint)(InternalConfig.LineCount - lineIndex - 1);
                    // Only the first ReelConfig.LineCount entries take an initial icon; any
                    // further hidden rows continue the reel strip through GetNext.
                    var iconIndex = enumerationIndex < ReelConfig.LineCount ? IconEnumerator.GetInitial(reelIndex, enumerationIndex) : IconEnumerator.GetNext(reelIndex, enumerationIndex);
                    entity.AddComponent(ComponentNames.DrawableIndex, iconIndex);
                    entity.AddComponent(ComponentNames.ReelIndex, reelIndex);
                    entity.AddComponent(ComponentNames.LineIndex, y);
                    entity.AddComponent(ComponentNames.EnumerationIndex, enumerationIndex);
                    entity.AddComponent(ComponentNames.Visible, true);
                    entity.Register();
                    // Keyed by its row, as a stopped reel keys it (the rows hidden above the reels negative).
                    EntityCache[reelIndex, y] = entity;
                    --y;
                }
            }
            // Created once after the loop, not once per reel.
            var processAnim = new Entity(EntitiesEngine);
            processAnim.AddComponent(ComponentNames.ProcessAnimation, new Evtero.Utils.SetArray<Evtero.Actions.Interval.AbstractIntervalAction>());
            processAnim.Register();
        }
    }
}
