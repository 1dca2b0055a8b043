namespace ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox
{
    /// <summary>
    /// A bonus that came to the user's inbox, by its kind.
    /// </summary>
    public class NewBonusDto
    {
        /// <summary>
        /// A bomb strike bonus that a friend sent.
        /// </summary>
        public class BombStrikeBonusDto
        {
        }
    }
}
