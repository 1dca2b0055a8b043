/*
 * Builds formatter delegates from a .NET format specifier: "N2" becomes "{0:N2}", so 1234.5
 * formats as "1,234.50" in the invariant culture.
 */
namespace MinigameEngine.Infrastructure.Executor.Message
{
    using System;
    using System.Globalization;

    public static class FormatHelper
    {
        public static Func<object, string> GetFormatter(string format)
        {
            return x => DataFormat(x, format);
        }

        private static string DataFormat(object data, string format)
        {
            format = "{0:" + format + "}";
            return string.Format(CultureInfo.InvariantCulture, format, data);
        }
    }
}
