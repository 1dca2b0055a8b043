using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins
{
    /// <summary>The sticky icons' boost of a lion's side (Slot414's flow controller implements it).</summary>
    public interface ISlot367StickyIconBoostFlowController
    {
        Task BoostIconsAsync(Slot367ScatPrizeSide side, CancellationToken token);
    }
}
