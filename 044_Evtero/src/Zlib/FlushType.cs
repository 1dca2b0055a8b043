/*
 * Values 0 to 4 follow zlib's flush constants in order, from no flush up to Finish.
 */
namespace Evtero.Zlib
{
    public enum FlushType
    {
        NoFlush,
        PartialFlush,
        SyncFlush,
        FullFlush,
        Finish
    }
}
