/*
 * Wild activator that pins icons 14 and 28 to draw order 999 and reports each non-cycle wild
 * animation stop to the reel-number callback given at construction. It can also set the volume of
 * every sound player under a wild's icon object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    /// <summary>
    /// wild activator for slot86
    /// </summary>
    internal class Slot86WildActivator : AdvancedWildActivator
    {
        /// <summary>
        /// Receives the reel number whenever OnStoped runs for an animation other than
        /// CycleAnimation.
        /// </summary>
        private Action<int> OnWildAnimationStoped;

        public Slot86WildActivator(GameComponent[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes, Action<int> wildStopAction)
            : base(wilds, nameConvention, wildIndexes)
        {
            OnWildAnimationStoped = wildStopAction;
        }

        public Slot86WildActivator(GameComponent[][] wilds, Vector2D symbolSize, SceneObject animIconHolder, IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention, Action<int> wildStopAction)
            : base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
        {
            OnWildAnimationStoped = wildStopAction;
        }

        protected override void SetIconDrawOrder(int iconIndex, GameComponent iconObject)
        {
            // Other icon indices keep whatever draw order they already had.
            if (iconIndex == 14 || iconIndex == 28)
                iconObject.DrawOrder = 999;
        }

        protected override void OnStoped(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (animationNum != CycleAnimation)
            {
                OnWildAnimationStoped(reelNum);
            }
        }

        public void SetIconSoundVolume(int reelNum, int iconPosition, int iconIndex, int animationNum, float volume)
        {
            // Returns without change unless iconIndex is a configured wild, the reel number is
            // below the reel count and the icon index is positive.
            if (!_wildIndexes.Any(p => p.IconIndex == iconIndex))
                return;

            if (reelNum >= _wilds.Length || iconIndex <= 0)
                return;

            var wildsInReel = _wilds[reelNum];
            if (wildsInReel == null)
                return;

            // iconIndex is incremented before use, so both the wild lookup and the icon name use
            // the next id, e.g. 14 is looked up as 15.
            var index = GetWildIndex(wildsInReel, ++iconIndex, iconPosition);

            var wild = wildsInReel[index];
            if (wild == null)
                return;

            var iconObject = wild.FindById<SceneObject>(_nameConvention.GetIconName(iconIndex));
            if (iconObject == null)
                return;

            var soundObjects = iconObject.FindByType<SoundPlayerSceneObject>();
            if (soundObjects == null)
                return;

            foreach (var soundObject in soundObjects)
            {
                soundObject.SoundModel.Volume = volume;
            }
        }
    }
}
