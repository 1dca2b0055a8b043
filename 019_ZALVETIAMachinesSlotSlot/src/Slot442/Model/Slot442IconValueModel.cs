using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Model
{
    /// <summary>
    /// An icon's value on the field: the icon (its reel, line and the icon it stands as) and its credits.
    /// </summary>
    public class Slot442IconValueModel
    {
        public IconIndex IconIndex { get; set; }

        public double Value { get; set; }
    }
}
