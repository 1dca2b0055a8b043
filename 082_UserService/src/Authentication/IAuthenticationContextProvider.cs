/*
 * Asynchronous source of an authentication context; every implementation shown caches the first
 * built context.
 */
using System.Threading.Tasks;

namespace UserService.Authentication
{
    public interface IAuthenticationContextProvider<TAuthenticationContext> where TAuthenticationContext : class
    {
        Task<TAuthenticationContext> GetAuthenticationContextAsync();
    }
}
