/*
 * Orders nodes by DrawOrder, and by Y position when DrawOrder ties.
 */
using System.Collections.Generic;

namespace Evtero.Scene.V3.Iso
{
    class YComparer<T> : IComparer<T>
    where T : AbstractNode
    {
        /// <summary>
        /// The Y difference is truncated to int, so gaps under one unit compare as equal.
        /// </summary>
        public int Compare(T x, T y) => x.DrawOrder == y.DrawOrder ?
            (int)(x.TransformModel.PositionY - y.TransformModel.PositionY) : 
            x.DrawOrder - y.DrawOrder;
    }
}
