/*
 * Adds the Windows identifier Udid to the common authentication fields.
 */
namespace UserService.Authentication.Windows
{
    public interface IWindowsAuthenticationContext : IAuthenticationContext
    {
        string Udid { get; }
    }
}
