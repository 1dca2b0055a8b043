/*
 * Extends the symbol icon model with a static and an animated object for icon 20 on each reel,
 * found by id in the icons scene. The constructor wraps each found object in a
 * ReferenceModelSceneObject placed where the original was, and rebuilds its animation actions.
 * Icon asks the base model first and falls back to these per-reel objects only for icon 20, when
 * the base returns null.
 */
using System.Linq;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot128
{
    internal class Slot128IconModel : ReelsEngine.SymbolIconModel
    {
        private const string IconTemplate = "icon_{0}_reel_{1}";
        private const string AnimationTemplate = "anim_{0}_reel_{1}";
        private const string RepeatedActionId = "repeated";

        private readonly SceneObject[] _iconFastCash;
        private readonly SceneObject[] _animFastCash;

        /// <summary>
        /// The icon count given to the base model is the number of children in the icons scene.
        /// </summary>
        public Slot128IconModel(SceneObject iconsScene, SceneObject soundsScene,  IIconNameConvention nameConvention, IGraphicsSlotParams slotParams, params string[] animationNames) : base(iconsScene, soundsScene, iconsScene.Children.Count, nameConvention, slotParams.SuperSymbols, animationNames)
        {
            _iconFastCash = new SceneObject[slotParams.SlotColumns];
            _animFastCash = new SceneObject[slotParams.SlotColumns];
            InitFastCashItems(iconsScene, slotParams);
        }

        private void InitFastCashItems(SceneObject iconsScene, IGraphicsSlotParams slotParams)
        {
            for (var i = 0; i < slotParams.SlotColumns; i++)
            {
                // For reel N the ids are icon_20_reel_N and anim_20_reel_N; if an object is not
                // found, WrapIcon throws when it reads icon.Game.
                _iconFastCash[i] = WrapIcon(iconsScene.FindById<SceneObject>(string.Format(IconTemplate, 20, i)));
                _animFastCash[i] = WrapIcon(iconsScene.FindById<SceneObject>(string.Format(AnimationTemplate, 20, i)));
                CollectActions(_animFastCash[i], slotParams.ResourceConvention.AnimationName);
            }
        }

        public override Evtero.Components.GameComponent Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            var defaultIcon = base.Icon(iconIndex, animated, reelIndex);
            if (defaultIcon != null)
            {
                return defaultIcon;
            }

            if (iconIndex == 20)
            {
                // reelIndex must be below SlotColumns; with the default of 0, the first reel's
                // object is returned.
                return animated ? _animFastCash[reelIndex] : _iconFastCash[reelIndex];
            }

            return null;
        }

        private ReferenceModelSceneObject WrapIcon(SceneObject icon)
        {
            // Puts the wrapper in the original's place: it is added to the same parent, the icon
            // is detached, its DrawOrder is copied, and the icon is re-parented under the wrapper.
            var wrapper = new ReferenceModelSceneObject(icon.Game);
            icon.Parent.AddChild(wrapper);
            wrapper.Parent.RemoveChild(icon);
            wrapper.DrawOrder = icon.DrawOrder;

            wrapper.AddChild(icon);
            return wrapper;
        }

        private void CollectActions(SceneObject icon, string animName)
        {
            // The named action is replaced by one collected in parallel from the object; removing
            // it first stops Add from hitting a duplicate key, and the looping repeated action is
            // added only if that key is missing.
            var animation = icon.CollectParallelAction(animName);
            icon.Actions.Remove(animName);
            icon.Actions.Add(animName, animation);

            if (!icon.Actions.ContainsKey(RepeatedActionId))
            {
                icon.Actions.Add(RepeatedActionId, new Evtero.Actions.Interval.RepeatInterval(animation));
            }
        }
    }
}
