using System;

namespace ZALVETIA.Android.Common.ANRs.Utils
{
    /// <summary>
    /// Created with the container (the bootstrapper activates it) to hand a stuck touch to the
    /// touch debugger's logger, which it takes only when it first needs it. Nothing in the engine
    /// reports a stuck touch yet, so nothing reaches it.
    /// </summary>
    public class TouchDebuggerListener
    {
        private readonly Lazy<ITouchDebuggerLogger> _logger;

        public TouchDebuggerListener(Lazy<ITouchDebuggerLogger> logger)
        {
            _logger = logger;
        }
    }
}
