/*
 * Seek origins with explicit values Set 0, Cur 1 and End 2, as C stdio uses.
 */
namespace Evtero.Audio.Ogg
{
    public enum NativeSeekMode : int
    {
        Cur = 1,
        End,
        Set = 0
    }
}
