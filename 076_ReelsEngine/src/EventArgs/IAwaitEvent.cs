/*
 * Lets event arguments carry an Awaiter for handlers to reach.
 */
using System;

namespace ReelsEngine.EventArgs {
    public interface IAwaitEvent {
        Awaiter Awaiter { get; }
    }
}
