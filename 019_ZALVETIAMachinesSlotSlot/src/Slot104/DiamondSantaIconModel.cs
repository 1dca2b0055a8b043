/*
 * Extends the right icon model with the graphics and sounds of the expanding wild and the big
 * expanding wild, found by fixed ids in the icons and sounds scenes. They are registered in the
 * inherited static, animated and sound collections, both after the base constructor has run. Keys
 * follow one scheme: the static and loop icons sit under the wild's icon index, row animations
 * under index plus row plus one, and the single big-wild animation under the big index plus one.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Evtero.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaIconModel : RightIconModel
    {
        public DiamondSantaIconModel(SceneObject iconsScene,
                                     SceneObject soundsScene,
                                     IIconNameConvention nameConvention,
                                     DiamondSantaSlotParameters slotParams,
                                     params string[] animationNames)
            : base(iconsScene, soundsScene, nameConvention, animationNames)
        {
            CreateExpandingWildIcons(iconsScene, soundsScene, slotParams, animationNames);
            CreatrBigWildIcons(iconsScene, soundsScene, slotParams, animationNames);
        }

        private void CreateExpandingWildIcons(SceneObject iconsScene, SceneObject soundsScene, DiamondSantaSlotParameters slotParams, string[] animationNames)
        {
            var staticIcon = WrapIcon(iconsScene.FindById<SceneObject>("icon_expanding"));
            _staticIcons.Add(slotParams.ExpandengWildIcon, staticIcon);

            // The loop icon is stored under the same key as the static icon, but in the animated
            // collection.
            var loopIcon = WrapIcon(iconsScene.FindById<SceneObject>("loop_expanding"));
            CollectActions(loopIcon, animationNames);
            _animIcons.Add(slotParams.ExpandengWildIcon, loopIcon);

            // Row i is looked up as anim_expanding_i and stored under ExpandengWildIcon + i + 1.
            // With three rows the keys are +1, +2 and +3; a missing row scene is skipped and
            // leaves that key empty.
            for (int i = 0; i < slotParams.SlotRows; i++)
            {
                var animScene = iconsScene.FindById<SceneObject>(string.Format("anim_expanding_{0}", i));
                if (animScene != null)
                {
                    var anim = WrapIcon(animScene);
                    CollectActions(anim, animationNames);
                    _animIcons.Add(slotParams.ExpandengWildIcon + i + 1, anim);
                }
            }

            var soundScene = soundsScene.FindById<SceneObject>("expanding_sound");
            // Only the first child of the sound scene is used; if it is not a
            // SoundPlayerSceneObject, no sound is registered for the wild.
            var sound9 = soundScene.Children[0] as SoundPlayerSceneObject;
            if (sound9 != null)
            {
                _sounds.Add(slotParams.ExpandengWildIcon, sound9.ToSoundWrapper());
            }
        }

        private void CreatrBigWildIcons(SceneObject iconsScene, SceneObject soundsScene, DiamondSantaSlotParameters slotParams, string[] animationNames)
        {
            var staticIconBig = WrapIcon(iconsScene.FindById<SceneObject>("icon_big_expanding"));
            _staticIcons.Add(slotParams.ExpandengWildBigIcon, staticIconBig);

            var loopIconBig = WrapIcon(iconsScene.FindById<SceneObject>("loop_big_expanding"));
            CollectActions(loopIconBig, animationNames);
            _animIcons.Add(slotParams.ExpandengWildBigIcon, loopIconBig);

            // The big wild has one animation under key ExpandengWildBigIcon + 1, with no per-row
            // variants.
            var anim1Big = WrapIcon(iconsScene.FindById<SceneObject>("anim_big_expanding"));
            CollectActions(anim1Big, animationNames);
            _animIcons.Add(slotParams.ExpandengWildBigIcon + 1, anim1Big);

            var soundSceneBig = soundsScene.FindById<SceneObject>("big_expanding_sound");
            var soundBig = soundSceneBig.Children[0] as SoundPlayerSceneObject;
            if (soundBig != null)
            {
                _sounds.Add(slotParams.ExpandengWildBigIcon, soundBig.ToSoundWrapper());
            }
        }
    }
}
