namespace Slots.Common.API.Model.Machine
{
    /// <summary>Whether the server asks the game to offer rating it after a spin.</summary>
    public enum RateStatus
    {
        None
    }
}
