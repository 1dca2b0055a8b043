/*
 * Plain holder for the three web fields, which WebAuthenticationContextProvider fills in one step.
 */
namespace UserService.Authentication.Web
{
    public class WebAuthenticationContext : IWebAuthenticationContext
    {
        public string Guid { get; set; }
        public string OsName { get; set; }
        public string OsVersion { get; set; }
    }
}
