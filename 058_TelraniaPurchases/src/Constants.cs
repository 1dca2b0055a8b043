/*
 * Fixed SDK name and version strings, compiled into callers as constants.
 */
namespace Telrania.Purchases {
    public static class Constants {
        public const string SdkName = "Telrania.Purchases";
        public const string SdkVersion = "2.1.0";
    }
}
