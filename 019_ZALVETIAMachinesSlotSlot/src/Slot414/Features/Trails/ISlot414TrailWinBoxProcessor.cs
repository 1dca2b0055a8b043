/*
 * Trail win-box contract: a read-only extended-grid flag and one awaitable trail playback for a
 * single icon index under a respin mode, cancellable by token.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails
{
    public interface ISlot414TrailWinBoxProcessor
    {
        bool IsExtendedGrid { get; }
        Task PlayTrailAsync(IconIndex iconIndex, Slot367RespinMode reSpinMode, CancellationToken token);
    }
}
