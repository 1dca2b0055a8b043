
/*
 * Supplies the naming strings for one indexed wheel through IWheelNameConvention; only the wheel
 * name depends on the index.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222 {
    using ZALVETIA.Machines.Slot.Wheel;
    public class Slot222WheelNameConvention : IWheelNameConvention {
        private readonly int _index;

        public string WheelName {
            // Index 2 yields "arrow_2".
            get { return string.Format("arrow_{0}", _index); }
        }

        public string WheelSectorPattern {
            // The placeholder is returned unformatted, unlike WheelName.
            get { return "sector_{0}"; }
        }

        public string WheelSectorTextName {
            get { return "txt"; }
        }

        public string WheelSectorWinStateName {
            get { return "anim"; }
        }

        public Slot222WheelNameConvention(int index) {
            _index = index;
        }
    }
}
