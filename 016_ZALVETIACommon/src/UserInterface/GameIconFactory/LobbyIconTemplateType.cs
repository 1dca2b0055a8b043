namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    /// <summary>
    /// The template a machine's icon is built from: a lobby row's icon unless its icon type names
    /// another.
    /// </summary>
    public enum LobbyIconTemplateType
    {
        Default,
        Big,
        Inline,
        Tall
    }
}
