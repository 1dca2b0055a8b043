/*
 * Builds the Slot421 reel engine on top of the shared reel engine, replacing two of its
 * subsystems. The constructor stores the nudge animation render object, the wild icon list and the
 * Slot421 state provider, and passes everything else to the base engine. The render-system factory
 * combines those three values with the base engine's entity engine, icon model, render objects and
 * entity components. The nudge-system factory reuses the Slot221 nudge system instead of a Slot421
 * one.
 */
using System.Collections.Generic;
using ReelsEngine.Nudging;
using ZALVETIA.Machines.Slot.Slot.Slot221;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.ReelEngine
{
    public class Slot421ReelEngine : Core.ReelEngine
    {
        /// <summary>
        /// These three fields are only read by CreateRenderSystem and are handed on to the Slot421
        /// render system; the engine itself does nothing else with them.
        /// </summary>
        private readonly IReelsIconsObject _nudgeAnimIconRenderObject;
        private readonly IList<int> _wildIcons;
        private readonly Slot421ReelEngineStateProvider _reelEngineStateProvider;

        public Slot421ReelEngine(
            Game game,
            IReelsIconsObject iconRenderObject,
            IReelsIconsObject animIconRenderObject,
            IIconModel iconModel,
            IReelsConfig config,
            IIconEnumerator iconEnumerator,
            IReelsIconsObject nudgeAnimIconRenderObject,
            IList<int> wildIcons,
            Slot421ReelEngineStateProvider reelEngineStateProvider,
            bool fixFirstLineShift = false) : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
            _nudgeAnimIconRenderObject = nudgeAnimIconRenderObject;
            _wildIcons = wildIcons;
            _reelEngineStateProvider = reelEngineStateProvider;
        }

        protected override UpdateRenderSystem CreateRenderSystem()
        {
            // Returns the Slot421 render system in place of the base one, built from the base
            // engine's shared state plus the three Slot421-only dependencies.
            return new Slot421UpdateRenderSystem(EntitiesEngine, IconModel, IconRenderObject, AnimationIconRenderObject, EntityComponents,
                _nudgeAnimIconRenderObject, _wildIcons, _reelEngineStateProvider);
        }

        protected override NudgeReelSystem CreateNudgeSystem()
        {
            // The `as` cast passes null unless the configured icon enumerator implements
            // IDynamicNudgingIconEnumerator, so this engine expects a dynamic-nudging enumerator.
            return new Slot221NudgeReelSystem(EntitiesEngine, IconEnumerator as IDynamicNudgingIconEnumerator, ReelConfig, EntityCache, EntityComponents);
        }
    }
}
