using Evtero.Ext;
using Evtero.Utils;

namespace ZALVETIA.Machines
{
    /// <summary>
    /// Thin wrappers over ToCommaSeparatedString for int and double values.
    /// </summary>
    public class StringFormater
    {
        public static string StringSeparatedByCommaFromNumber(int v)
        {
            return v.ToCommaSeparatedString();
        }

        public static string StringSeparatedByCommaFromNumber(double v)
        {
            return v.ToCommaSeparatedString();
        }
    }
}
