/*
 * Exposes a popup's scene component and a boolean TaskCompletionSource whose Task callers can
 * await for the show result.
 */
using System.Threading.Tasks;
using Evtero;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Components.PopupsComponents
{
    public interface ISlotPopup
    {
        GameComponent SceneObject { get; }

        TaskCompletionSource<bool> ShowCompletionSource { get; }
    }
}
