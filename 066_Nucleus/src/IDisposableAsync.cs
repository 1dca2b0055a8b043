/*
 * Contract for releasing resources asynchronously through an awaitable call.
 */
using System.Threading.Tasks;

namespace Nucleus
{
    public interface IDisposableAsync
    {
        Task DisposeAsync();
    }
}
