/*
 * Adds to the common response whether an update is available, along with its version name and
 * numeric version code.
 */
using Telrania.Purchases.EPayments.Models;

namespace Telrania.Purchases.EPayments.Pras.Models
{
    public class CheckAppUpdateResponse: CommonResponse
    {
        public bool UpdateAvailable { get; set; }
        public string AppUpdateVersionName { get; set; }
        public int AppUpdateVersionCode { get; set; }
    }
}
