/*
 * Channel bits; All is 15, that is R | G | B | A ORed.
 */
using System;

namespace Evtero.Graphics.States
{
    [Flags]
    public enum ColorWriteMask
    {
        None = 0,

        R = 1,

        G = 2,

        B = 4,

        A = 8,

        All = 15,

        RedGreenBlueAlpha = All,
    }
}
