namespace ZALVETIA.Common.UserInterface.UserCenter
{
    /// <summary>
    /// A sub menu of a user center screen, shown and hidden with it.
    /// </summary>
    public interface ISubMenuContainer
    {
        void Show();

        void Hide();
    }
}
