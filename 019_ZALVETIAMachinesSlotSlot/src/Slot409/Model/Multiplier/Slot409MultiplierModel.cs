using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Model.Multiplier
{
    /// <summary>
    /// A multiplier on the field: its cell and its value.
    /// </summary>
    public class Slot409MultiplierModel
    {
        public IconIndex IconIndex { get; set; }

        public int Value { get; set; }
    }

    public class Slot409MultipliersModel
    {
        public IList<Slot409MultiplierModel> MultiplierModels { get; set; } = new List<Slot409MultiplierModel>();
    }
}
