/*
 * Carries option strings plus optional country and state codes. NotLimited has no options and no
 * location, while the LDU preset and factory add LDU with country and state 0 or with caller-given
 * values.
 */
namespace Facebook.Common
{
    public class DataProcessingOptions 
    {
        private const string LDU = "LDU";

        /// <summary>
        /// readonly fixes only the reference; the caller's array is kept, not copied, so its items
        /// stay mutable.
        /// </summary>
        public readonly string[] Options;
        public readonly int? Country;
        public readonly int? State;

        public DataProcessingOptions(string[] options, int? country, int? state)
        {
            Options = options;
            Country = country;
            State = state;
        }

        public static readonly DataProcessingOptions NotLimited = 
            new DataProcessingOptions(new string[0], null, null);

        public static readonly DataProcessingOptions LimitedWithGeolocation =
            new DataProcessingOptions(new[] { LDU }, 0, 0);

        public static DataProcessingOptions CreateLimitedOptionsWithLocation(int country, int state)
        {
            return new DataProcessingOptions(new[] { LDU }, country, state);
        }
    }
}
