/*
 * Adds the iOS vendor identifier to the common authentication fields.
 */
namespace UserService.Authentication.Ios
{
    public interface IIosAuthenticationContext : IAuthenticationContext
    {
        string IdForVendor { get; }
    }
}
