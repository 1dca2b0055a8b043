namespace Slots.Common.Events
{
    /// <summary>
    /// Asks for a machine to be opened (screens showing over the lobby close as it opens).
    /// </summary>
    public class OpenMachineEvent
    {
        public OpenMachineEvent(int gameSubTypeId, bool fromChallenge)
        {
            GameSubTypeId = gameSubTypeId;
            FromChallenge = fromChallenge;
        }

        public int GameSubTypeId { get; }

        /// <summary>
        /// A challenge's mission asked for the machine.
        /// </summary>
        public bool FromChallenge { get; }
    }
}
