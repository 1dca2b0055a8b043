/*
 * On initialization, after base setup runs, asks the injected background icon setter to place
 * random background icons for the zero line, once per initialize.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.FakeReels
{
    internal class Slot409FakeReelInitializeComponent : SlotComponent
    {
        private readonly Slot409BgIconsSetter _iconsSetterBase;

        public Slot409FakeReelInitializeComponent(Slot409BgIconsSetter iconsSetter)
        {
            _iconsSetterBase = iconsSetter;
        }

        public override void Initialize()
        {
            base.Initialize();

            _iconsSetterBase.SetRandomBgIconsForZeroLine();
        }
    }
}
