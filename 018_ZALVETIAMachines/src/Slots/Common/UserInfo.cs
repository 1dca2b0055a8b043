namespace Slots.Common
{
    /// <summary>
    /// The signed-in user as the games show them: the first name (empty until the host sets it; no answer of the
    /// servers in this program carries one).
    /// </summary>
    public class UserInfo
    {
        public string FirstName { get; set; } = string.Empty;
    }
}
