using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes
{
    /// <summary>What a kind of re-spins does at one of their steps (each step's processor is one of these).</summary>
    public interface IReSpinsTypeProcessor
    {
        /// <summary>The kind of re-spins it serves.</summary>
        string ReSpinsType { get; }

        Task ProcessAsync(CancellationToken token);
    }
}
