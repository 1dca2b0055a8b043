/*
 * Reel engine variant that lays out its own reel grid and resets a flag on its icon enumerator
 * whenever a reel starts. The constructor requires an enumerator that is a
 * WildQueensIconEnumerator and accepts a placement system. It hands that system over and keeps a
 * typed reference for Start; any other enumerator type makes the casts throw.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsSceneObjects = ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace ZALVETIA.Machines.Slot.Slot.Slot75
{
    internal class WildQueensReelsEngine : ReelEngine
    {
        private readonly WildQueensIconEnumerator _specificEnumerator;

        public WildQueensReelsEngine(Game game, ReelsSceneObjects.IReelsIconsObject iconRenderObject, ReelsSceneObjects.IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
            ((ISymbolPlacementSystemAware)IconEnumerator).SymbolPlacementSystem = PlacementSystem;
            _specificEnumerator = (WildQueensIconEnumerator)IconEnumerator;
        }

        protected override void CreateEntities()
        {
            for (var reelIndex = 0; reelIndex < InternalConfig.ReelCount; reelIndex++)
            {
                // Starting height example: with LineCount 5, Offset.Y -100 and SymbolSize.Y 100,
                // this is (5 - (int)(1 + 1)) * 100 = 300. The first entity then sits at 200, and
                // each later one a symbol lower.
                var yPos = (InternalConfig.LineCount - (int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1)) * InternalConfig.SymbolSize.Y;
                for (var lineIndex = InternalConfig.LineCount - 1; lineIndex >= 0; lineIndex--)
                {
                    var reel = new Entity(EntitiesEngine);
                    reel.AddComponent(ComponentNames.Position, new Vector2D((float)Math.Ceiling(reelIndex * InternalConfig.SymbolSize.X + InternalConfig.Offset.X), yPos - InternalConfig.SymbolSize.Y));
                    // The enumeration index counts from 0 at lineIndex LineCount - 1. Rows below
                    // ReelConfig.LineCount take initial icons, and any extra rows take the next
                    // icon.
                    reel.AddComponent(ComponentNames.DrawableIndex, (uint)(InternalConfig.LineCount - lineIndex - 1) < ReelConfig.LineCount ? IconEnumerator.GetInitial(reelIndex, (uint)(InternalConfig.LineCount - lineIndex - 1)) : IconEnumerator.GetNext(reelIndex, (uint)(InternalConfig.LineCount - lineIndex - 1)));
                    reel.AddComponent(ComponentNames.ReelIndex, reelIndex);
                    reel.AddComponent(ComponentNames.LineIndex, lineIndex);
                    reel.AddComponent(ComponentNames.EnumerationIndex, (uint)(InternalConfig.LineCount - lineIndex - 1));
                    reel.AddComponent(ComponentNames.Visible, true);
                    reel.Register();
                    AfterBrakingSystem.EntityCache[reelIndex, lineIndex] = reel;
                    yPos -= InternalConfig.SymbolSize.Y;
                }
            }

            // One extra entity holds an empty set of interval actions for animation processing.
            var animations = new Entity(EntitiesEngine);
            animations.AddComponent(ComponentNames.ProcessAnimation, new SetArray<AbstractIntervalAction>());
            animations.Register();
        }

        public override void Start(int reelIndex, Vector2D velocity, float time)
        {
            // Reset on every reel start, before the base class starts the reel.
            _specificEnumerator.CheckUpper = false;
            base.Start(reelIndex, velocity, time);
        }
    }
}
