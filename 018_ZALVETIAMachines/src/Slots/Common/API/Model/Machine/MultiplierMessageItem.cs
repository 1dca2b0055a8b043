namespace Slots.Common.API.Model.Machine
{
    /// <summary>One multiplier a spin's response offers (213's spells: one of them is won).</summary>
    public class MultiplierMessageItem
    {
        public int MultiplierValue { get; set; }

        public bool Won { get; set; }
    }
}
