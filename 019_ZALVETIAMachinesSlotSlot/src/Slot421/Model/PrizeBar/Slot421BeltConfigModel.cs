/*
 * Holds three lists of prize entries, one per belt: Bg, Fs and Sfs.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar
{
    public class Slot421BeltConfigModel
    {
        public List<Slot421PrizeModel> BgBelt;
        public List<Slot421PrizeModel> FsBelt;
        public List<Slot421PrizeModel> SfsBelt;
    }
}
