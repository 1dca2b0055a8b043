/*
 * Plain data holder carrying a sequence of video URLs, the machineAvailable flag and a
 * CompletePopupType value.
 */
using System.Collections.Generic;

namespace ZALVETIA.Common.UserInterface.Collectibles
{
    public class CompletePopupResult
    {
        public IEnumerable<string> VideoUrls;
        public bool machineAvailable;
        public CompletePopupType PopupType { get; set; }
    }
}
