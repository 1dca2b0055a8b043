namespace Slots.Common.API.Model.Rooms
{
    /// <summary>
    /// The lobby's rooms, by the numbers the server gives them.
    /// </summary>
    public enum RoomName
    {
    }
}
