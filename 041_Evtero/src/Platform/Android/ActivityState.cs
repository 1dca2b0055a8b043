using System;

namespace Evtero.Platform.Android
{
    /// <summary>
    /// The state of an android activity.
    /// </summary>
    [Flags]
    public enum ActivityState
    {
        /// <summary>
        /// The activity is active.
        /// </summary>
        Active = (1 << 0),
        /// <summary>
        /// The activity has focus.
        /// </summary>
        Focused = (1 << 1),
        /// <summary>
        /// The activity is in multi-window mode.
        /// </summary>
        MultiWindow = (1 << 2),
        /// <summary>
        /// The activity is active and has focus.
        /// </summary>
        ActiveFocused = (Active | Focused),
        /// <summary>
        /// The activity is active and in multi-window mode.
        /// </summary>
        ActiveMultiWindow = (Active | MultiWindow)
    }
}
