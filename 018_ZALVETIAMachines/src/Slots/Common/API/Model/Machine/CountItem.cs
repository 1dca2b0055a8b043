namespace Slots.Common.API.Model.Machine
{
    /// <summary>A count a spin's response tells (213's rocks collected in its bag).</summary>
    public class CountItem
    {
        public int count;
    }
}
