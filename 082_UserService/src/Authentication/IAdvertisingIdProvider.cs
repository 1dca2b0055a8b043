/*
 * Asynchronous advertising id source, awaited last by the shared context builder.
 */
using System.Threading.Tasks;

namespace UserService.Authentication
{
    public interface IAdvertisingIdProvider
    {
        Task<string> GetAdvertisingIdAsync();
    }
}
