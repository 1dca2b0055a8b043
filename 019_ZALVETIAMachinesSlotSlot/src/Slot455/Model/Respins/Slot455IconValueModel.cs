using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Model.Respins
{
    /// <summary>
    /// The value a scatter icon carries on the field, with the text the icon shows for it.
    /// </summary>
    public class Slot455IconValueModel
    {
        public Slot455ScatterType ScatterType { get; set; }

        public int Value { get; set; }

        public Point Position { get; set; }

        public string FormatedValue { get; set; }
    }
}
