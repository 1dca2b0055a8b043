using System;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UserInterface
{
    /// <summary>
    /// A screen shown as a whole (a lobby, a plugin's screen, a toast).
    /// </summary>
    public interface IScreen : ISceneObjectHolder, IDisposable
    {
    }
}
