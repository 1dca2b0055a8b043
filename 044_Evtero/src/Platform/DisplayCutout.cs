/*
 * Safe insets on each of the four screen edges, as Int32 values.
 */
using System;

namespace Evtero.Platform
{
    public struct DisplayCutout
    {
        public Int32 SafeInsetTop;
        
        public Int32 SafeInsetBottom;
        
        public Int32 SafeInsetLeft;
        
        public Int32 SafeInsetRight;
    }
}
