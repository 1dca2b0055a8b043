using System.Collections.Generic;

namespace Slots.Common.BlockingAction
{
    /// <summary>
    /// The program's queue of blocking actions (popups and flows that hold the game until they
    /// end), as diagnostics read it: the command that runs and the ones that wait.
    /// </summary>
    public class BlockingActionQueue
    {
        public static BlockingActionQueue Instance { get; } = new BlockingActionQueue();

        /// <summary>
        /// The command that runs now; null when none does.
        /// </summary>
        public string CurrentCommand { get; private set; }

        /// <summary>
        /// The commands that wait their turn, the next first.
        /// </summary>
        public List<object> ActionList { get; } = new List<object>();
    }
}
