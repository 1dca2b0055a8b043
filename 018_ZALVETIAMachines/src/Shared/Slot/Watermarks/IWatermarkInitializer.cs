using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>Readies what the watermarks show (their scenes) before the engine is made.</summary>
    public interface IWatermarkInitializer
    {
        Task InitializeAsync(CancellationToken token);
    }
}
