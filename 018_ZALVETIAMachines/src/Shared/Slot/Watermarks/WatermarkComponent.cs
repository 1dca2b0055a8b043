using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>
    /// Puts a slot's watermarks up as it starts: readies their scenes, then has the engine made on its holder, with
    /// the watermarks the slot opens with where its data says so.
    /// </summary>
    public class WatermarkComponent : SlotComponent
    {
        private readonly IWatermarkEngineController _engineController;
        private readonly IWatermarkInitializer _initializer;
        private readonly IWatermarkInitializeStateProvider _initializeStateProvider;

        public WatermarkComponent(IWatermarkEngineController engineController, IWatermarkInitializer initializer,
            IWatermarkInitializeStateProvider initializeStateProvider)
        {
            _engineController = engineController;
            _initializer = initializer;
            _initializeStateProvider = initializeStateProvider;
        }

        public override async Task InitializeAsync(CancellationToken token)
        {
            await base.InitializeAsync(token);
            await _initializer.InitializeAsync(token);
            _engineController.Initialize(_initializeStateProvider.SetInitialWatermarks);
        }
    }
}
