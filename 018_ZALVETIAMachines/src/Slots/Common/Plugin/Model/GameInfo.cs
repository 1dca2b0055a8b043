namespace Slots.Common.Plugin.Model
{
    /// <summary>The game a plugin runs, as the lobby describes it to the server.</summary>
    public class GameInfo
    {
        public int gameSubTypeId;
    }
}
