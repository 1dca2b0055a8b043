using System.Threading.Tasks;
using Facebook.Common.Model;

namespace Facebook.Common
{
    /// <summary>
    /// The facade over a platform's Facebook SDK: one call at a time, a refused call signs the
    /// user in again (FacadeBase).
    /// </summary>
    public class FacebookFacade : FacadeBase, IFacebook
    {
        private readonly IFacebookPlatform _platform;

        public FacebookFacade(IFacebookPlatform platform)
        {
            _platform = platform;
        }

        protected override Task LogoutInternal() => _platform.Logout();

        protected override Task<FacebookUser> AuthenticateInternal(string[] permissions, bool ignoreCachedToken = false)
            => _platform.Login(permissions, ignoreCachedToken);

        protected override Task<FacebookUser> GetMeInternal(string[] userFields) => _platform.GetMe(userFields);
    }
}
