namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    /// <summary>
    /// The shape of a machine's lobby icon.
    /// </summary>
    public enum LobbyIconType
    {
        Normal,
        Tall
    }
}
