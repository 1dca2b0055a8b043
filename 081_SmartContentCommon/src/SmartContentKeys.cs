/*
 * Holds the string key constant for the holders-ready request.
 */
using Evtero.Scene.V3;

namespace SmartContent.Common
{
    public class SmartContentKeys
    {
        public const string HoldersReadyRequestKey = "holdersReadyRequestKey";
    }
}
