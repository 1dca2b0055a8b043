namespace Slots.Common.Share
{
    /// <summary>
    /// Shares the game's content through the platform's share sheet.
    /// </summary>
    public interface IShareCommunicator
    {
    }
}
