/*
 * Touch states; the default value 0 is Unknown, followed by Begin, Move and End.
 */
namespace Evtero.Input
{
    public enum TouchState
    {
        Unknown, Begin, Move, End
    }
}
