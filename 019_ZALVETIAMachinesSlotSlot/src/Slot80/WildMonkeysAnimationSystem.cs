/*
 * Animation system that plays named animations stored on the scene icon belonging to an entity.
 * StartAnimation and StopAnimation resolve the icon from the entity's reel and drawable index and
 * look up the animation by name in the icon's Actions. They then add it to or remove it from each
 * process-animation entity's list, record or clear it on the entity as its draw animation, and
 * raise OnAnimationStarted or OnAnimationStopped.
 */
using ReelsEngine;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine.EntityTools;
using ReelsEngine.Systems;
using System;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    public class WildMonkeysAnimationSystem : AnimationSystem
    {
        private readonly IIconModel _iconModel;

        public WildMonkeysAnimationSystem(Engine engine, IIconModel iconModel, EntityComponentCollection components) : base(engine, iconModel, components)
        {
            _iconModel = iconModel;
        }

        /// <summary>
        /// Asks the icon model for the icon at this drawable and reel index with the second
        /// argument true; the result is null when it is not a ControlNode.
        /// </summary>
        protected ControlNode GetSceneIcon(int reelIndex, int drawIndex)
        {
            return _iconModel.Icon(drawIndex, true, reelIndex)as ControlNode;
        }

        public override void StartAnimation(Entity entity, string animation, Action onAnimEnded = null)
        {
            // Returns silently on a null entity, a missing icon, a null name or an unknown
            // animation, and no event is raised in those cases.
            if (entity == null)
                return;
            var drawIndex = entity.Get(Components.DrawableIndex);
            var reelIndex = entity.Get(Components.ReelIndex);
            var sceneIcon = GetSceneIcon(reelIndex, drawIndex);
            // ReSharper disable once SuspiciousTypeConversion.Global
            AbstractAction ansimAction = null;
            if (sceneIcon == null || animation == null || !sceneIcon.Actions.TryGetValue(animation, out ansimAction))
                return;
            var anim = ansimAction as AbstractIntervalAction;

            // Begin runs once for each process-animation entity whose Add call returns true.
            foreach (var animEntity in ProcessAnimationEntities.Array)
                if (animEntity.Get(Components.ProcessAnimation).Add(anim))
                    anim.Begin();

            entity.Add(Components.DrawAnimation, anim);

            OnAnimationStarted?.Invoke(entity);
        }

        public override void StopAnimation(Entity entity, string animation)
        {
            var drawIndex = entity.Get(Components.DrawableIndex);
            var reelIndex = entity.Get(Components.ReelIndex);
            var sceneIcon = GetSceneIcon(reelIndex, drawIndex);

            // Returns without changes or events when the icon or the named animation is missing.
            if (sceneIcon == null || !sceneIcon.Actions.TryGetValue(animation, out AbstractAction action))
                return;
            var anim = action as AbstractIntervalAction;

            // End is called once per process-animation entity, each time after removal from that
            // entity's list.
            foreach (var animEntity in ProcessAnimationEntities.Array)
            {
                animEntity.Get(Components.ProcessAnimation).Remove(anim);
                anim.End();
            }

            entity.Remove(Components.DrawAnimation);
            OnAnimationStopped?.Invoke(entity);
        }
        public event Action<Entity> OnAnimationStarted;
        public event Action<Entity> OnAnimationStopped;
    }
}
