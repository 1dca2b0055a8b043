namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    /// <summary>
    /// The template a machine's icon is built from.
    /// </summary>
    public enum LobbyIconTemplateType
    {
        Big,
        Inline,
        Tall
    }
}
