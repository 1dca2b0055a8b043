using System.Diagnostics;

namespace Slots.Common.DeveloperTools
{
    public static class Dev
    {
        /// <summary>
        /// Measures an activity's lifetime for the developer tools.
        /// </summary>
        public static readonly Stopwatch PerformanceMeasure = new Stopwatch();
    }
}
