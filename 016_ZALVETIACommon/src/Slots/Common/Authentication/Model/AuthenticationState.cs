namespace Slots.Common.Authentication.Model
{
    /// <summary>
    /// How the user is signed in.
    /// </summary>
    public enum AuthenticationState
    {
        SA,
        Facebook,
        One
    }
}
