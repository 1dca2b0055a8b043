/*
 * Seek origins with implicit values 0, 1 and 2, matching C's SEEK_SET, SEEK_CUR and SEEK_END.
 */
namespace Evtero.Audio.Mp3
{
    public enum NativeSeekMode : int
    {
        Set, Cur, End,
    }
}
