using System;
using System.Threading.Tasks;

namespace Slots.Common.Screen
{
    /// <summary>
    /// Runs work on the game's thread, where the scene may be changed.
    /// </summary>
    public interface IDispatcher
    {
        Task ToGameThreadAsync(Action action);

        /// <summary>Runs the named operation on the game's thread (the name tells it in logs).</summary>
        Task ToGameThreadAsync(Action action, string operationName) => ToGameThreadAsync(action);

        /// <summary>Runs the function on the game's thread and hands back what it returned.</summary>
        async Task<T> ToGameThreadAsync<T>(Func<T> function)
        {
            var result = default(T);
            await ToGameThreadAsync(() => { result = function(); });
            return result;
        }
    }
}
