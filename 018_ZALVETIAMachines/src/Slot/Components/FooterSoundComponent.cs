using Slots.Common;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Events.SoundEvents;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// Plays the footer's click sounds from the slot's sounds scene: spin, stop and the bet buttons, and the free
    /// spins' start popup's close.
    /// </summary>
    public class FooterSoundComponent : ListenerSlotComponent, IListener<SpinPressed>, IListener<StopPressed>,
        IListener<BetIncreasePressed>, IListener<BetDecreasePressed>, IListener<StartFreeSpinsClose>
    {
        private FooterSoundModel _sounds;

        public override void Initialize()
        {
            base.Initialize();
            _sounds = MachineEnvironment.SoundsScene == null ? null : FooterSoundModel.Create(MachineEnvironment.SoundsScene);
        }

        public void Handle(SpinPressed message) => _sounds?.Spin();

        public void Handle(StopPressed message) => _sounds?.Stop();

        public void Handle(BetIncreasePressed message) => _sounds?.Increase();

        public void Handle(BetDecreasePressed message) => _sounds?.Decrease();

        public void Handle(StartFreeSpinsClose message) => _sounds?.StartFreeSpins();
    }
}
