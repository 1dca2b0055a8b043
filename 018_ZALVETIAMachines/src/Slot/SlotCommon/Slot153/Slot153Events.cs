/*
 * Groups the bonus game's event types as nested classes; all but BonusJackpotWin are empty
 * markers, and it carries a jackpot name fixed at construction.
 */
namespace ZALVETIA.Machines.Slot.SlotCommon.Slot153
{
    internal class Slot153Events
    {
        #region Bonus game events
        
        public class BonusStart
        {
        }
        
        public class BonusFinish
        {
        }

        public class BonusJackpotWin
        {
            public string JackpotName { get; }

            public BonusJackpotWin(string name)
            {
                JackpotName = name;
            }
        }

        public class BonusEnd
        {
        }

        #endregion
    }
}
