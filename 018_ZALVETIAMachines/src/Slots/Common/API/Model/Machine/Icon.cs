namespace Slots.Common.API.Model.Machine
{
    /// <summary>An item of a bonus level: its position among the items and the value it holds.</summary>
    public class Icon
    {
        public int position;
        public int value;
        /// <summary>The item's kind (107's ingredient), where the bonus names one.</summary>
        public int type;
    }
}
