namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// A sticky cell of a spin as the server tells it (213's rocks): its place, counted line by line, and its rock's state
    /// (JUST_ADDED as it lands).
    /// </summary>
    public class StickyStateItem
    {
        public int PositionId;
        public string RockState;
    }
}
