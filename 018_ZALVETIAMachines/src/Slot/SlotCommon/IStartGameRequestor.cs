using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A slot component that asks for the machine's start itself (a MAAS machine's start route), in the server's
    /// common form; the slot game asks it in place of the server's start.
    /// </summary>
    public interface IStartGameRequestor
    {
        Task<Slots.Common.API.Model.Machine.StartGameResponse> DoRequest();
    }
}
