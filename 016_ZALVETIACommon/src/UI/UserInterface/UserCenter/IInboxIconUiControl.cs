namespace ZALVETIA.Common.UI.UserInterface.UserCenter
{
    /// <summary>
    /// The inbox icon of the user center's bottom panel (no member of it is called yet).
    /// </summary>
    public interface IInboxIconUiControl
    {
    }
}
