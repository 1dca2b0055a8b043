namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile
{
    /// <summary>
    /// A popup of the user's profile (its edit popup extends it); nothing calls a member of it.
    /// </summary>
    public interface IUserProfilePopup
    {
    }
}
