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
    }
}
