using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot236
{
    /// <summary>
    /// Slot236's random wilds for the slot's life: as the reels stop, a wild on each cell of the spin's wild icons
    /// (the server's wild ids, flat cell indexes row by row, as the machines read them), kept by the controller until
    /// the reels speed up again.
    /// </summary>
    public class Slot236RandomWildComponent : SlotComponent
    {
        private readonly ISlot236Config _config;
        private readonly IReelEngine _reelEngine;
        private Slot236RandomWildController _controller;

        public Slot236RandomWildComponent(ISlot236Config config, IReelEngine reelEngine)
        {
            _config = config;
            _reelEngine = reelEngine;
        }

        public override void Initialize()
        {
            base.Initialize();
            _controller = new Slot236RandomWildController(_config, _reelEngine);
            _controller.Subscribe();
            _reelEngine.SlotsStoped += OnSlotsStopped;
        }

        private void OnSlotsStopped()
        {
            var wildIds = SpinResult?.wildIconInfo?.wildIds;
            if (wildIds == null)
            {
                return;
            }
            var reelCount = MachineEnvironment.SlotParams.SlotColumns;
            foreach (var position in wildIds)
            {
                _controller.Register(new IconIndex(position % reelCount, position / reelCount, _config.RandomWildIconId));
            }
        }

        public override void Unsubscribe()
        {
            if (_controller != null)
            {
                _reelEngine.SlotsStoped -= OnSlotsStopped;
                _controller.Unsubscribe();
                _controller.Clear();
            }
            base.Unsubscribe();
        }
    }
}
