using System;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UserInterface
{
    /// <summary>
    /// A screen shown as a whole (a lobby, a plugin's screen, a toast).
    /// It handles the back button while shown.
    /// </summary>
    public interface IScreen : ISceneObjectHolder, INavigationBackSupport, IDisposable
    {
    }
}
