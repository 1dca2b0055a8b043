using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A slot component that asks for the machine's start itself (a MAAS machine's start route), in the server's
    /// common form; the slot game asks it in place of the server's start. Where the token is cancelled (the slot
    /// closed) while the request is out, nothing of its answer is handled: the request ends cancelled.
    /// </summary>
    public interface IStartGameRequestor
    {
        Task<Slots.Common.API.Model.Machine.StartGameResponse> DoRequest(CancellationToken token = default);
    }
}
