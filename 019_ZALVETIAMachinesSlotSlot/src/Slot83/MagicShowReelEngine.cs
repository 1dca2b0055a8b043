/*
 * Builds one reel entity per cell of every reel and stores each in AfterBrakingSystem.EntityCache
 * by [reel, line]. GetForceStopedEntity reads that cache back directly. ConfigureEntities runs
 * only after all cells exist, and one extra entity is made last.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    using System;

    using Evtero;
    using Evtero.Entities;
    using Evtero.Utils;

    using ReelsEngine;
    using ReelsEngine.Components;
    using ReelsEngine.ReelsSceneObjects;

    internal class MagicShowReelEngine : ReelEngine
    {
        public MagicShowReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift) : 
        base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }

        public Entity GetForceStopedEntity(int reelIndex, int lineIndex)
        {
            return this.AfterBrakingSystem.EntityCache[reelIndex, lineIndex];
        }

        protected override void CreateEntities()
        {
            // The first reel row sits at this y. For example, 5 lines, an Offset.Y of -100 and a
            // symbol height of 100 give 5 - (int)(1 + 1) = 3.
            var linesStart = this.InternalConfig.LineCount - (int)(Math.Abs(this.InternalConfig.Offset.Y) / this.InternalConfig.SymbolSize.Y + 1f);

            for (var i = 0; i < this.InternalConfig.ReelCount; i++)
            {
                var y = linesStart;
                for (var j = this.InternalConfig.LineCount - 1; j >= 0; j--)
                {
                    var entity = new Entity(this.EntitiesEngine);
                    // The x position is rounded up to a whole unit, and y is the row counter times
                    // the symbol height.
                    entity.AddComponent(ComponentNames.Position, new Vector2D((float)Math.Ceiling((double)(i * this.InternalConfig.SymbolSize.X + this.InternalConfig.Offset.X)), y * this.InternalConfig.SymbolSize.Y));

                    var enumerationIndex = (uint)(this.InternalConfig.LineCount - j - 1);
                    // The first ReelConfig.LineCount enumeration indices take the reel's initial
                    // icons; any further ones take the next icons.
                    var iconIndex = enumerationIndex < this.ReelConfig.LineCount ? this.IconEnumerator.GetInitial(i, enumerationIndex) : this.IconEnumerator.GetNext(i, enumerationIndex);

                    entity.AddComponent(ComponentNames.DrawableIndex, iconIndex);
                    entity.AddComponent(ComponentNames.ReelIndex, i);
                    entity.AddComponent(ComponentNames.LineIndex, j);
                    entity.AddComponent(ComponentNames.EnumerationIndex, enumerationIndex);
                    entity.AddComponent(ComponentNames.Visible, true);
                    entity.Register();

                    this.AfterBrakingSystem.EntityCache[i, j] = entity;
                    --y;
                }
            }

            // The visible rows take the start's view, as a stop lays it, over the cells drawn from the strips.
            this.ConfigureEntities();

            // This extra entity is not in the cache and carries only an empty set of interval
            // actions for ProcessAnimation.
            var reelEntity = new Entity(this.EntitiesEngine);
            reelEntity.AddComponent(ComponentNames.ProcessAnimation, new SetArray<Evtero.Actions.Interval.AbstractIntervalAction>());
            reelEntity.Register();
        }
    }
}
