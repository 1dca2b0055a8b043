/*
 * Converts milliseconds to whole seconds, rounding to nearest, even on ties (2500 gives 2), and
 * clamping negatives to 0.
 */
using System;

namespace ZALVETIA.Common.UI.UserInterface.Popups.VideoPlayer
{
    public static class VideoHelper
    {
        private const int MsInSecond = 1000;
        
        public static int ConvertMsToSeconds(float ms)
        {
            var result = (int) Math.Round(ms / MsInSecond);
            return result < 0 ? 0 : result;
        }
    }
}
