namespace Slots.Common.API.Model.Rooms
{
    /// <summary>
    /// A room of the lobby that opens at a level, as the server configures it.
    /// </summary>
    public class LevelBasedRoomConfiguration
    {
        public int roomId;

        public RoomName roomName;

        public int level;
    }
}
