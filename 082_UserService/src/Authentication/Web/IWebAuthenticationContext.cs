/*
 * Reduced web context holding only the GUID and the operating system; it does not extend
 * IAuthenticationContext.
 */
namespace UserService.Authentication.Web
{
    public interface IWebAuthenticationContext
    {
        string Guid { get; set; }
        string OsName { get; set; }
        string OsVersion { get; set; }
    }
}
