/*
 * Holds a reel, line and drawable index plus an animation flag, with value equality over the three
 * indices only, so copies that differ just in IsAnimated compare equal.
 */
using Evtero;
namespace ZALVETIA.Machines.Core.BaseGame
{
    public class IconIndex
    {
        public int Line;
        public int Reel;
        public int DrawableIndex;
        public bool IsAnimated;
        
        public IconIndex(int reel, int line, int drawIndex, bool  isAnimated = true)
        {
            Reel = reel;
            Line = line;
            DrawableIndex = drawIndex;
            IsAnimated = isAnimated;
        }

        /// <summary>
        /// 是否是同一点
        /// </summary>
        /// <param name="other">other</param>
        protected bool Equals(IconIndex other)
        {
            return Line == other.Line && Reel == other.Reel && DrawableIndex == other.DrawableIndex;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type match is required, so a subclass instance never equals a base
            // IconIndex.
            if (obj.GetType() != GetType())
                return false;
            return Equals((IconIndex) obj);
        }

        public override int GetHashCode()
        {
            return ((Line*397) ^ Reel)*397 ^ DrawableIndex;
        }

        /// <summary>
        /// 转换为网格点
        /// </summary>
        public Point AsPoint()
        {
            // Reel is passed first and Line second.
            return new Point(Reel, Line);
        }
    }
}
