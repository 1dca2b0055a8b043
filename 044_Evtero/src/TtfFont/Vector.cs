/*
 * A pair of 32-bit integer coordinates held in lowercase public fields.
 */
using System;

namespace Evtero.TtfFont
{
    public struct Vector
    {
        public Int32 x;
        public Int32 y;
    }
}
