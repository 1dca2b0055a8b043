using System;

namespace Slots.Common.Utils
{
    public static class GcManager
    {
        /// <summary>
        /// Collects all generations and runs the finalizers of what was collected.
        /// </summary>
        public static void GcCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
