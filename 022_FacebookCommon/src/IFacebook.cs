using System.Threading.Tasks;
using Facebook.Common.Model;

namespace Facebook.Common
{
    /// <summary>
    /// Facebook as the program uses it: the user's sign-in, the signed-in user, the sign-out.
    /// </summary>
    public interface IFacebook
    {
        Task<FacebookUser> Authenticate(string[] permissions = null, bool ignoreCachedToken = false);

        Task<FacebookUser> GetMe(string[] userFields = null);

        Task Logout();
    }

    /// <summary>
    /// A platform's Facebook SDK under the facade: its login, the user it signed in, its logout.
    /// </summary>
    public interface IFacebookPlatform
    {
        Task<FacebookUser> Login(string[] permissions, bool ignoreCachedToken);

        Task<FacebookUser> GetMe(string[] userFields);

        Task Logout();
    }
}
