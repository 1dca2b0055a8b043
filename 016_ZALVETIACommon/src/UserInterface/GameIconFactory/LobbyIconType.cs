namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    /// <summary>
    /// The shape of a machine's lobby icon, and the template it is built from.
    /// </summary>
    public enum LobbyIconType
    {
        Normal,
        [LobbyIconTemplate(LobbyIconTemplateType.Tall)]
        Tall
    }
}
