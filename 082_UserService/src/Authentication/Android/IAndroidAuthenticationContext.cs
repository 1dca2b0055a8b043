/*
 * Adds the Android device identifier to the common authentication fields.
 */
namespace UserService.Authentication.Android
{
    public interface IAndroidAuthenticationContext : IAuthenticationContext
    {
        string AndroidId { get; }
    }
}
