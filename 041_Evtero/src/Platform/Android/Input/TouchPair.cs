/*
 * Holds two Touch values together, one stored as Down and one as Move.
 */
using Evtero.Input;

namespace Evtero.Platform.Android.Input
{
    internal struct TouchPair
    {
        public Touch Down;
        public Touch Move;
    }
}
