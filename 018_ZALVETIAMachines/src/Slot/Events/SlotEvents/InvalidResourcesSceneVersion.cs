namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>A machine's resources are of another scene version than its parameters say.</summary>
        public class InvalidResourcesSceneVersion
        {
            public InvalidResourcesSceneVersion(int gameSubTypeId, string message)
            {
                GameSubTypeId = gameSubTypeId;
                Message = message;
            }

            public int GameSubTypeId { get; }

            public string Message { get; }
        }
    }
}
