namespace Slots.Common.Machines
{
    /// <summary>
    /// The entry point of a game package that the lobby loads as a plug-in: the lobby asks it for the game it opens.
    /// </summary>
    public interface IPluginFactory
    {
    }
}
