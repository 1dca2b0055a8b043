namespace Slots.Common.API.Model.Rooms
{
    /// <summary>
    /// The kinds of lobby room, by the numbers the server gives them.
    /// </summary>
    public enum RoomType
    {
    }
}
