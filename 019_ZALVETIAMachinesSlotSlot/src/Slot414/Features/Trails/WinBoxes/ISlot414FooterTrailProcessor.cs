/*
 * Footer trail contract with a single awaitable call that plays trails for one respin mode and
 * stops on cancellation.
 */
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails.WinBoxes
{
    public interface ISlot414FooterTrailProcessor
    {
        Task PlayTrailsAsync(Slot367RespinMode reSpinMode, CancellationToken token);
    }
}
