using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Evtero.Models;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Machines.Shared.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel.SectorContent;
using ZALVETIA.Machines.Slot.Wheel.WheelStates.Builder;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    /// <summary>
    /// Machine 117's wheel of fortune over the game: its node <c>wheel</c> (an invented name) turned by the wheel
    /// framework through equal sectors, from the first, onto the sector it is told; its scene is the one its creator names.
    /// </summary>
    [SceneResource("{0}")]
    internal class Slot117WheelPopup : PopupV3<bool>
    {
        private const string WheelId = "wheel";

        /// <summary>Its spin's timings (invented: no file gives them), in milliseconds and turns a second.</summary>
        private static readonly WheelConfig Config = new WheelConfig
        {
            StartDuration = 1000,
            RotationDuration = 1500,
            StopDuration = 1500,
            RotationFrequency = 1f,
            Direction = WheelDirection.Right,
            StopDistance = 0.5f,
        };

        private Facade _wheel;

        public Slot117WheelPopup(ContainerNode node) : base(node)
        {
        }

        /// <summary>The wheel of that many sectors, at rest on its first, turned on the pulse given.</summary>
        public void SetWheel(IFramePulse framePulse, int sectorsCount)
        {
            _wheel = new Facade(framePulse, this.FindById<AbstractNode>(WheelId).TransformModel, sectorsCount);
            _wheel.Initialize();
        }

        /// <summary>Spins the wheel onto the sector and ends when it stands on it.</summary>
        public Task RotateAsync(int sector)
        {
            _wheel.Start(_wheel.Sectors[sector]);
            return _wheel.WaitStopAsync();
        }

        public override void Close(bool result)
        {
            _wheel?.Dispose();
            base.Close(result);
        }

        private sealed class Facade : WheelControllerFacadeBase
        {
            private readonly TransformModel _transform;
            private readonly int _sectorsCount;

            public Facade(IFramePulse framePulse, TransformModel transform, int sectorsCount)
                : base(framePulse, new NullSectorChangedSoundHandler(), 0)
            {
                _transform = transform;
                _sectorsCount = sectorsCount;
            }

            protected override TransformModel GetWheelTransform() => _transform;

            protected override IReadOnlyList<IWheelSector> CreateSectors()
            {
                var builder = new RightCellWheelSectorBuilder();
                foreach (var _ in Enumerable.Range(0, _sectorsCount))
                {
                    builder.AddSector(1, new WheelSectorContent(0, 0));
                }
                return builder.Build();
            }

            protected override IReadOnlyList<IWheelState> CreateStates() => new DefaultWheelStateBuilder<WheelConfig>().Build(Config);

            protected override ISectorDetector CreateSectorDetector() => new RightDirectionSectorDetector();
        }
    }
}
