/*
 * A rhombus reel engine for six reels. It connects the icon enumerator to the engine's placement
 * system and builds the reel-cell entities with their starting icons. Each entity is cached so it
 * can be found after a force stop. The engine also supplies a braking system that vertically
 * centres the shorter reels. The first three reels are three cells high and the rest are seven.
 */
using System;
using System.Collections.ObjectModel;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasyReelEngine : RhombusSlotReelEngine
    {
        public MermaidFantasyReelEngine(Game game, IReelsIconsObject iconRenderObject,
            IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config,
            IIconEnumerator iconEnumerator, bool fixFirstLineShift)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }

        /// <summary>
        /// The enumerator must implement ISymbolPlacementSystemAware or the cast throws.
        /// MermaidFantasyIconEnumerator implements it and needs the system before it maps wins.
        /// </summary>
        public override ReelsEngine.ReelEngine Initialize()
        {
            base.Initialize();
            ((ISymbolPlacementSystemAware)IconEnumerator).SymbolPlacementSystem = PlacementSystem;
            return this;
        }

        /// <summary>
        /// Returns the entity cached in CreateEntities for that reel and row key.
        /// </summary>
        public Entity GetForceStopedEntity(int reelIndex, int lineIndex)
        {
            return AfterBrakingSystem.EntityCache[reelIndex, lineIndex];
        }

        protected override void CreateEntities()
        {
            for (var i = 0; i < InternalConfig.ReelCount; i++)
            {
                // The first row key is LineCount, minus the whole symbol heights in the vertical
                // offset, minus one more. With 7 lines and an offset under one symbol height it
                // starts at 6. The first entity then gets row 5 at y = 5 symbol heights, and each
                // next entity is one symbol height less in y.
                var wordPosY = InternalConfig.LineCount -
                               (int) (Math.Abs(InternalConfig.Offset.Y)/InternalConfig.SymbolSize.Y + 1);
                for (int j = InternalConfig.LineCount - 1; j >= 0; j--)
                {
                    var e = new Entity(EntitiesEngine);
                    // X is rounded up to a whole unit.
                    e.AddComponent(ComponentNames.Position,
                        new Vector2D((float)Math.Ceiling(i*InternalConfig.SymbolSize.X + InternalConfig.Offset.X),(wordPosY - 1)*InternalConfig.SymbolSize.Y));

                    // The enumeration index counts up from 0 as rows are built. The first
                    // ReelConfig.LineCount cells take the initial reel icons, and any extra rows
                    // are filled from GetNext.
                    var enumerationIndex = (uint)(InternalConfig.LineCount - j - 1);
                    var drawableIndex = enumerationIndex < ReelConfig.LineCount
                        ? IconEnumerator.GetInitial(i, enumerationIndex)
                        : IconEnumerator.GetNext(i, enumerationIndex);

                    e.AddComponent(ComponentNames.DrawableIndex, drawableIndex);
                    e.AddComponent(ComponentNames.ReelIndex, i);
                    e.AddComponent(ComponentNames.LineIndex, wordPosY - 1);
                    e.AddComponent(ComponentNames.EnumerationIndex, enumerationIndex);
                    e.AddComponent(ComponentNames.Visible, true);
                    e.Register();

                    // Cached so GetForceStopedEntity can reach cells after a force stop, keyed by its row, as a stopped reel keys it.
                    AfterBrakingSystem.EntityCache[i, wordPosY - 1] = e;
                    --wordPosY;
                }
            }

            // One extra entity carries the set of interval actions that the engine processes as
            // animations.
            var animationEntity = new Entity(EntitiesEngine);
            animationEntity.AddComponent(ComponentNames.ProcessAnimation, new SetArray<AbstractIntervalAction>());
            animationEntity.Register();
        }

        public override ReadOnlyCollection<int> ReelsColumnsHeight
        {
            get
            {
                // Builds a new collection on each call: three 3-cell reels, then three 7-cell
                // reels. The result is passed to the braking system.
                return new ReadOnlyCollection<int>(new[]
                {
                    3,
                    3,
                    3,
                    7,
                    7,
                    7
                });
            }
        }

        protected override RhombusSlotBrakingSystem CreateRhombusSlotBrakingSystem()
        {
            return new MermaidFantasySlotBrakingSystem(EntitiesEngine, InternalConfig, ReelConfig, ReelsColumnsHeight,
                EntityComponents);
        }
    }
}
