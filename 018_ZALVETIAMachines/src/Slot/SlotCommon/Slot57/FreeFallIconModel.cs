/*
 * Loads two sounds per icon from the sounds scene, both looked up by the name convention's sound
 * name with a suffix. The "_0" component's first child is wrapped into the base sounds collection,
 * and the "_1" component's first child is kept as the icon's bang sound. Both are stored under
 * index - 1, and GetExplodeSound looks up that same shifted key.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57
{
    class FreeFallIconModel : DefaultIconModel
    {
        /// <summary>
        /// Bang sounds keyed by the shifted icon index, filled only by CreateSounds.
        /// </summary>
        protected Dictionary<int, GameComponent> _bangSounds = new Dictionary<int, GameComponent>();

        public FreeFallIconModel(
            GameComponent icons,
            GameComponent soundsScene,
            IIconNameConvention nameConvention,
            List<IconDescr> longIcons,
            params String[] animationNames)
            : base(icons, soundsScene, nameConvention, longIcons, animationNames) { }

        protected override void CreateSounds(int index, GameComponent soundsScene, IIconNameConvention nameConvention)
        {
            // If either component is missing or has no children, that sound is skipped and no
            // entry is added.
            GameComponent sound = soundsScene.FindById<GameComponent>(nameConvention.GetSoundName(index) + "_0");
            GameComponent bangSound = soundsScene.FindById<GameComponent>(nameConvention.GetSoundName(index) + "_1");

            if (sound != null && sound.GetChildren().Count > 0)
            {
                sounds.Add(index - 1, sound.GetChildren()[0].ToSoundWrapper());
            }

            if (bangSound != null && bangSound.GetChildren().Count > 0)
            {
                // Icon index 1 is stored under key 0, so callers of GetExplodeSound pass the
                // shifted value. Dictionary.Add throws if the same index is loaded twice.
                _bangSounds.Add(index - 1, bangSound.GetChildren()[0]);
            }
        }

        public GameComponent GetExplodeSound(int iconIndex)
        {
            GameComponent explodeSound;
            // When no bang sound exists for the key, TryGetValue leaves explodeSound null, so
            // callers get null rather than an exception.
            _bangSounds.TryGetValue(iconIndex, out explodeSound);
            return explodeSound;
        }
    }
}
