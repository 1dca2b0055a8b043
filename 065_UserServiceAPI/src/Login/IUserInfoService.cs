using System.Threading;
using System.Threading.Tasks;
using UserService.API.Login.Models;

namespace UserService.API.Login
{
    /// <summary>
    /// Service used to get information about the user 
    /// </summary>
    public interface IUserInfoService
    {
        /// <summary>
        /// Get the user info from the database
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for cancelling the operation</param>
        Task<UserResponse> GetUserInfoAsync(CancellationToken cancellationToken);
    }
}
