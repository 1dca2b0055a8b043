/*
 * Names wild states "wild" plus the animation number, e.g. 3 gives wild3, with "default" as the
 * stop state.
 */
namespace ReelsEngine
{
    public class WildNameConvention : IReelAnimationNameConvention
    {
        public string GetIconName(int iconIndex)
        {
            return "icon_" + iconIndex;
        }

        public string GetStartStateName(int animationNum)
        {
            return string.Format("wild{0}", animationNum);
        }

        public string GetStopStateName()
        {
            return "default";
        }
    }
}
