using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Preloader;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>A slot game as its host starts it: the preloader to show, then the loading of its scene.</summary>
    public interface IAbstractSlotGame
    {
        AbstractPreloaderControl GetPreloader();

        Task LoadAsync(CancellationToken cancellationToken);
    }
}
