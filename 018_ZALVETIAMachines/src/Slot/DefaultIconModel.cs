using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// A slot's icons from its icons scene: for each icon (numbered from 1 in the scene's names, kept from 0) its
    /// static and animated graphic, wrapped to be drawn on the reels, with the named and default animations gathered, and its
    /// sound from the sounds scene. Long icons are kept for the models that draw them.
    /// </summary>
    public class DefaultIconModel : IconModelBase, IIconModel
    {
        protected readonly Dictionary<int, GameComponent> staticIcons = new Dictionary<int, GameComponent>();
        protected readonly Dictionary<int, GameComponent> animIcons = new Dictionary<int, GameComponent>();
        protected readonly Dictionary<int, ISoundPlayerWrapper> sounds = new Dictionary<int, ISoundPlayerWrapper>();

        /// <summary>Long icons' graphics by segment key: icon * 100 + segment (1 for the first).</summary>
        protected readonly Dictionary<int, GameComponent> longStaticIcons = new Dictionary<int, GameComponent>();
        protected readonly Dictionary<int, GameComponent> longAnimIcons = new Dictionary<int, GameComponent>();
        protected readonly List<IconDescr> _longIcons;

        public DefaultIconModel(GameComponent icons, GameComponent soundsScene, IIconNameConvention nameConvention,
            List<IconDescr> longIcons, params string[] animationNames)
        {
            _longIcons = longIcons ?? new List<IconDescr>();
            var count = icons.GetChildren().Count;
            for (var index = 1; index <= count; index++)
            {
                CreateIcons(index, icons, soundsScene, nameConvention, animationNames);
                if (soundsScene != null)
                {
                    CreateSounds(index, soundsScene, nameConvention);
                }
            }
        }

        protected virtual void CreateIcons(int index, GameComponent icons, GameComponent soundsScene,
            IIconNameConvention nameConvention, string[] animationNames)
        {
            var icon = icons.FindById<GameComponent>(nameConvention.GetName(index, false));
            if (icon != null)
            {
                staticIcons.Add(index - 1, WrapIcon(icon));
            }
            var animated = icons.FindById<GameComponent>(nameConvention.GetName(index, true));
            if (animated != null)
            {
                var wrapper = WrapIcon(animated);
                // The icon's default animation ("") too, which machines start by that name (Slot79's rhinos and wilds).
                foreach (var name in animationNames.Append(string.Empty).Distinct())
                {
                    CollectActions(wrapper, name, index - 1);
                }
                animIcons.Add(index - 1, wrapper);
            }
        }

        /// <summary>The icon's sound is the first child of the sound node its name gives; an icon may have none.</summary>
        protected virtual void CreateSounds(int index, GameComponent soundsScene, IIconNameConvention nameConvention)
        {
            var sound = soundsScene.FindById<GameComponent>(nameConvention.GetSoundName(index));
            if (sound != null && sound.GetChildren().Count > 0)
            {
                sounds.Add(index - 1, SoundPlayerWrapperBuilder.ToSoundWrapper(sound.GetChildren()[0]));
            }
        }

        public virtual int IconCount(int reelIndex)
        {
            return staticIcons.Count;
        }

        /// <summary>An icon by its index, else a long icon's segment by its key.</summary>
        public virtual GameComponent Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            GameComponent icon;
            if ((animated ? animIcons : staticIcons).TryGetValue(iconIndex, out icon))
            {
                return icon;
            }
            (animated ? longAnimIcons : longStaticIcons).TryGetValue(iconIndex, out icon);
            return icon;
        }

        public virtual ISoundPlayerWrapper GetIconSound(int iconIndex)
        {
            sounds.TryGetValue(iconIndex, out var sound);
            return sound;
        }
    }
}
