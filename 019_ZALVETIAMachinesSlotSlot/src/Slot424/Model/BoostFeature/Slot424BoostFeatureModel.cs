using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Multiplier;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Model.BoostFeature
{
    /// <summary>
    /// The multipliers its boost feature puts on the field's icons this spin.
    /// </summary>
    public class Slot424BoostFeatureModel
    {
        public List<Slot409MultiplierModel> MultiplierItems { get; set; }
    }
}
