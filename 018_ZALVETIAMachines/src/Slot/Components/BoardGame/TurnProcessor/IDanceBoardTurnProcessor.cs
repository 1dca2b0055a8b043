using System;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Components.BoardGame.TurnProcessor
{

    /// <summary>
    /// Interface of common processor for a dance board game
    /// </summary>
    /// <typeparam name="TTurnResult"></typeparam>
    public interface IDanceBoardTurnProcessor<TTurnResult>:IDisposable
    {
        /// <summary>
        /// Process one server response
        /// </summary>
        /// <returns></returns>
        Task<TTurnResult> ProcessAsync();
    }
   
}
