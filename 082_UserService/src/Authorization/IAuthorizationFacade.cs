/*
 * Hands out and refreshes the session token, and raises an event carrying a string when it is
 * updated.
 */
using System;
using System.Threading.Tasks;

namespace UserService.Authorization
{
    public interface IAuthorizationFacade
    {
        event Action<string> SessionTokenUpdated;
        Task<string> GetSessionTokenAsync();
        Task<string> RefreshSessionTokenAsync();
    }
}
