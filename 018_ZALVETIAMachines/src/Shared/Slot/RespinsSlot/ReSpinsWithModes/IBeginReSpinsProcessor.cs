using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes
{
    /// <summary>What a kind of re-spins does as they begin (a machine with several kinds of re-spins registers one per kind).</summary>
    public interface IBeginReSpinsProcessor
    {
        /// <summary>The kind of re-spins it serves.</summary>
        string ReSpinsType { get; }

        Task ProcessAsync(CancellationToken token);
    }
}
