using System;

namespace ZALVETIA.Machines.Minigame.Fluent.Core.Engine
{
    /// <summary>
    /// Description of IOnDoneInvoker.
    /// </summary>
    public interface IOnDoneInvoker
    {
        /// <summary>
        /// When Done
        /// </summary>
        /// <param name="action">Action</param>
        /// <returns>Returns IOnDoneInvoker</returns>
        IOnDoneInvoker Then(Action action);
    }
}
