/*
 * Classifies data as binary, ASCII or unknown, with values running from 0 to 2.
 */
namespace Evtero.Zlib
{
    public enum DataType
    {
        Binary,
        Ascii,
        Unknown
    }
}
