namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// One prize of a wheel feature as the server sends it: what it pays and how much, whether this spin won it,
    /// and whether it is shown as a mystery until a mini game reveals it.
    /// </summary>
    public class WheelPrize
    {
        public PrizeType Type { get; set; }

        public double Value { get; set; }

        public bool Won { get; set; }

        public bool Mystery { get; set; }
    }
}
