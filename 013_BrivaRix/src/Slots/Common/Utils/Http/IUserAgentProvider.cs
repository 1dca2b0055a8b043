using System.Threading.Tasks;

namespace Slots.Common.Utils.Http
{
    /// <summary>
    /// The user agent that the device's browser sends, for the program's own requests.
    /// </summary>
    public interface IUserAgentProvider
    {
        Task<string> GetUserAgentAsync();
    }
}
