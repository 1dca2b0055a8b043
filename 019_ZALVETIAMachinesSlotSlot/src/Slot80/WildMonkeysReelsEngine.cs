/*
 * Replaces the base engine's animation, render and command systems with this slot's versions after
 * the base creates them. For each system, the old update order is saved, the old system is
 * unregistered and the replacement gets the same order. The command system is rebuilt last because
 * its constructor takes the animation and render system instances, and it must receive the new
 * ones. Registration happens only once all three replacements exist.
 */
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysReelsEngine : ReelEngine
    {
        public WildMonkeysReelsEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
            IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
        }

        protected override void CreateSystems()
        {
            base.CreateSystems();

            var updateOrder = AnimationSystem.UpdateOrder;
            AnimationSystem.Unregister();
            var animationSystem = new WildMonkeysAnimationSystem(EntitiesEngine, IconModel, EntityComponents);
            // Hooked to the engine's own handlers, so animation start and stop notifications from
            // the new system still reach the engine.
            animationSystem.OnAnimationStarted += OnAnimationStarted;
            animationSystem.OnAnimationStopped += OnAnimationStopped;
            AnimationSystem = animationSystem;
            AnimationSystem.UpdateOrder = updateOrder;

            updateOrder = RenderSystem.UpdateOrder;
            RenderSystem.Unregister();
            RenderSystem = new WildMonkeysUpdateRenderSystem(EntitiesEngine, IconModel, IconRenderObject, AnimationIconRenderObject,
                EntityComponents) {UpdateOrder = updateOrder};

            updateOrder = CommandSystem.UpdateOrder;
            CommandSystem.Unregister();
            CommandSystem = new CommandSystem(EntitiesEngine, AnimationSystem, BrakingSystem, AccelerationSystem, RenderSystem)
            {UpdateOrder = updateOrder};

            RenderSystem.Register();
            CommandSystem.Register();

            AnimationSystem.Register();
        }
    }
}
