using ReelsEngine;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// The names of a slot's icons in its icons scene, numbered from 1: the static and the animated icon by their
    /// patterns ({0} takes the number), and the icon's sound node.
    /// </summary>
    public class DefaultIconNameConvention : IIconNameConvention
    {
        public const string SoundPattern = "sound_{0}";

        public DefaultIconNameConvention(string staticIconPattern, string animatedIconPattern)
        {
            StaticIconPattern = staticIconPattern;
            AnimatedIconPattern = animatedIconPattern;
        }

        public string StaticIconPattern { get; }

        public string AnimatedIconPattern { get; }

        public virtual string GetName(int iconIndex, bool isAnimated)
        {
            return string.Format(isAnimated ? AnimatedIconPattern : StaticIconPattern, iconIndex);
        }

        public virtual string GetSoundName(int iconIndex)
        {
            return string.Format(SoundPattern, iconIndex);
        }
    }
}
