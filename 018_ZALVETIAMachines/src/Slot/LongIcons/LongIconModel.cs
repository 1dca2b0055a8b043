/*
 * Builds the static and animated icon wrappers for each icon index and, for icons listed as long,
 * extra wrappers taken from scenes whose names end with a length suffix. CreateIcons is called
 * with a one-based index but stores entries under index - 1. Long entries are keyed as (index - 1)
 * * 100 + row, where row starts at 1. The distinct long lengths are gathered into _longLengthes,
 * which is shared across calls. The same list sets the order in which name suffixes are tried.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.LongIcons
{
    internal class LongIconModel : DefaultIconModel
    {
        /// <summary>
        /// Name suffix of a long icon scene; for length 3 it gives "_3x1".
        /// </summary>
        private const string LONG_END_PATTERN = "_{0}x1";
        /// <summary>
        /// Distinct long icon lengths, in the order they first appear in the long icon list; it is
        /// filled on the first long icon and then only re-checked.
        /// </summary>
        private readonly List<int> _longLengthes = new List<int>();

        public LongIconModel(GameComponent icons, GameComponent soundsScene,
            IIconNameConvention nameConvention, List<IconDescr> longIcons, params string[] animationNames)
            : base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
        }

        #region CreateIcons

        protected override void CreateIcons(int index, GameComponent icons, GameComponent soundsScene, 
            IIconNameConvention nameConvention, string[] animationNames)
        {
            var iconAsset = icons.FindById<GameComponent>(nameConvention.GetName(index,  false));
            var iconAssetAnim = icons.FindById<GameComponent>(nameConvention.GetName(index, true));
            if (iconAsset != null)
            {
                var iconWrapper = WrapIcon(iconAsset);
                staticIcons.Add(index - 1, iconWrapper);
            }

            if (iconAssetAnim != null)
            {
                var iconWrapperAnim = WrapIcon(iconAssetAnim);
                foreach (var name in animationNames)
                {
                    CollectActions(iconWrapperAnim, name, -1);
                }
                animIcons.Add(index - 1, iconWrapperAnim);
            }

            // Long icon descriptors use the zero-based index, so they are compared with index - 1.
            if (_longIcons.Any(longIcon => longIcon.IconIndex == index - 1))
            {
                CreateLongIcons(index, icons, nameConvention, animationNames);
            }
        }

        private void CreateLongIcons(int index, GameComponent icons, IIconNameConvention nameConvention,
                                     string[] animationNames)
        {
            foreach (var longIcon in _longIcons.Where(icon => !_longLengthes.Contains(icon.Length)))
            {
                _longLengthes.Add(longIcon.Length);
            }
            // The maximum length over all long icons, not over this icon alone, decides how many
            // animated row keys are added below.
            int iconLength = _longIcons.Max(longIcon => longIcon.Length);
            var iconAsset = FindLongIconScene(index, icons, nameConvention, false);
            if (iconAsset != null)
            {
                // The static long scene goes only under the key for the first row. The ContainsKey
                // check keeps a second call for the same index from adding it again.
                int iconIndex = (index - 1) * 100 + 1;
                if (!longStaticIcons.ContainsKey(iconIndex))
                {
                    var iconWrapper = WrapIcon(iconAsset);
                    longStaticIcons.Add(iconIndex, iconWrapper);
                }
            }

            var iconAssetAnim = FindLongIconScene(index, icons, nameConvention, true);
            if (iconAssetAnim != null)
            {
                var iconWrapper = WrapIcon(iconAssetAnim);
                foreach (var name in animationNames)
                {
                    CollectActions(iconWrapper, name, -1);
                }

                // One animated wrapper is shared by every row key. For index 4 and a maximum
                // length of 3, the keys are 301, 302 and 303.
                for (int i = 1; i <= iconLength; i++)
                {
                    int iconIndex = (index - 1) * 100 + i;
                    longAnimIcons.Add(iconIndex, iconWrapper);
                }
            }
        }

        /// <summary>
        /// Tries the base name with each known length suffix in turn and returns the first scene
        /// found. It returns null when no length matches or the list is empty.
        /// </summary>
        private GameComponent FindLongIconScene(int index, GameComponent icons, IIconNameConvention nameConvention, bool isAnim)
        {
            GameComponent iconAsset = null;
            foreach (var longLength in _longLengthes)
            {
                iconAsset = icons.FindById<GameComponent>(nameConvention.GetName(index, isAnim) + string.Format(LONG_END_PATTERN, longLength));
                if (iconAsset != null)
                {
                    break;
                }
            }

            return iconAsset;
        }

        #endregion
    }
}
