/*
 * Footer that shows the win divided by the multiplier while a random multiplier is pending, and
 * otherwise leaves win handling to the base.
 */
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
    internal class Slot146FooterComponent : FooterWithGameStateMachine<FooterWithTotalWinWithoutLines>
    {
        public override void Handle(SlotEvents.Win message)
        {
            if (IsRandomMultiplierActive)
            {
                // This is integer division, so a win of 250 with multiplier 5 shows 50, and 251
                // also shows 50. The random multiplier component raises the flag only together
                // with a value above 1.
                _footer.SetWin(message.Count / MultiplierValue, message.FreeSpinsAmount);
            }
            else
            {
                base.Handle(message);
            }
        }

        public bool IsRandomMultiplierActive
        {
            get;
            set;
        }

        /// <summary>
        /// Outside code can only set this value; only Handle reads it.
        /// </summary>
        public long MultiplierValue
        {
            private get;
            set;
        }
    }
}
