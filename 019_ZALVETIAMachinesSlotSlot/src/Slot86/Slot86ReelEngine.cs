/*
 * A reel engine that keeps two extra icon render objects, one for long icons and one for their
 * animations, and hands both to the Slot86UpdateRenderSystem it creates in place of the base
 * render system. All its other constructor arguments pass to the base engine unchanged.
 */
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    /// <summary>
    /// Reel engine that draws this slot's long icons (ids above 100) on their own two layers, through
    /// Slot86UpdateRenderSystem.
    /// </summary>
    internal class Slot86ReelEngine : ReelEngine
    {
        private readonly IReelsIconsObject _longIconRenderObject;
        private readonly IReelsIconsObject _longAnimIconRenderObject;

        public Slot86ReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
            IReelsIconsObject longIconRenderObject, IReelsIconsObject longAnimIconRenderObject,
            IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
            _longIconRenderObject = longIconRenderObject;
            _longAnimIconRenderObject = longAnimIconRenderObject;
        }

        /// <summary>
        /// Builds the render system from the engine's entities, icon model, regular layers and
        /// components. It then gives the render system the two long layers through setters, since
        /// its constructor takes only the regular ones.
        /// </summary>
        protected override UpdateRenderSystem CreateRenderSystem()
        {
            var renderSystem = new Slot86UpdateRenderSystem(EntitiesEngine, IconModel, IconRenderObject, AnimationIconRenderObject,
                EntityComponents);
            renderSystem.SetLongIconRenderObject(_longIconRenderObject);
            renderSystem.SetLongAnimIconRenderObject(_longAnimIconRenderObject);
            return renderSystem;
        }
    }
}
