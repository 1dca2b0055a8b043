using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Providers
{
    /// <summary>
    /// The reel engine the machine plays on.
    /// </summary>
    public interface ISlot408EngineProvider
    {
        IReelEngine GetEngine();
    }

    /// <summary>
    /// The machine's one engine (its slot parameters map one, always active).
    /// </summary>
    public class Slot408EngineProvider : ISlot408EngineProvider
    {
        private readonly IMultiReelEngine _multiReelEngine;

        public Slot408EngineProvider(IMultiReelEngine multiReelEngine)
        {
            _multiReelEngine = multiReelEngine;
        }

        public IReelEngine GetEngine() => _multiReelEngine.ReelEngines[0];
    }
}
