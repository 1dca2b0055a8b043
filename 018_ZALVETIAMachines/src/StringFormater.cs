/*
 * Gives int, long and double one shared extension name for text formatted by
 * ToCommaSeparatedString; each overload only forwards its value.
 */
using Evtero.Ext;
using Evtero.Utils;

namespace ZALVETIA.Machines
{
    /// <summary>
    /// Thin wrappers over ToCommaSeparatedString for int, long and double values.
    /// </summary>
    public static class StringFormater
    {
        public static string StringSeparatedByCommaFromNumber(this int v)
        {
            return v.ToCommaSeparatedString();
        }

        public static string StringSeparatedByCommaFromNumber(this long v)
        {
            return v.ToCommaSeparatedString();
        }

        public static string StringSeparatedByCommaFromNumber(this double v)
        {
            return v.ToCommaSeparatedString();
        }
    }
}
