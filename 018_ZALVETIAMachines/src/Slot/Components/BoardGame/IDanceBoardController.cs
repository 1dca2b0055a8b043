using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// Common interface for dance board controller, provides methods to update board based on server
    /// reels response
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    public interface IDanceBoardController<in TModel>:IDisposable
    {
        /// <summary>
        /// Update board by new state from reels response
        /// </summary>
        /// <param name="model"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task UpdateAsync(TModel model, CancellationToken cancellationToken = default(CancellationToken));
    }
}
