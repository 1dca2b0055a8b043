namespace ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// The inbox tab's content in the user center: set up once its scene is built.
    /// </summary>
    public interface IInboxTabContentPane
    {
        void Initialize();
    }
}
