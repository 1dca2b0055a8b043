using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.Preloader;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A slot game as its host starts it: the preloader to show, then the loading of its scene; the lobby's
    /// plugin screen hosts it as a plug-in.
    /// </summary>
    public interface IAbstractSlotGame : IPlugin
    {
        AbstractPreloaderControl GetPreloader();

        Task LoadAsync(CancellationToken cancellationToken);
    }
}
