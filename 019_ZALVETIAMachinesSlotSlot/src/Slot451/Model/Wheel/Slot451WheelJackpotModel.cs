/*
 * Wraps the list of wheel jackpot entries that the start-game response supplies as
 * WheelConfiguration.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Model.Wheel
{
    public class Slot451WheelJackpotModel
    {
        public IList<Slot451WheelJackpotItemModel> JackpotItemModels;
    }
}
