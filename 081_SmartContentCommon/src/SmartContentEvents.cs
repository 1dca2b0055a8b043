/*
 * Holds the string constant naming the holders-ready event.
 */
namespace SmartContent.Common
{
    public class SmartContentEvents
    {
        public const string HoldersReady = "holdersReady";
    }
}
