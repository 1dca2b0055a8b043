using System.Threading.Tasks;
using Evtero.Scene.V3;

namespace Slots.Common.Screen
{
    /// <summary>
    /// Builds controls from the scene resources their classes name and initializes them. The
    /// arguments fill the resource name's numbered placeholders in order; a container among them
    /// receives the new control as its child.
    /// </summary>
    public interface IUiControlFactory
    {
        T CreateAndInitialize<T>(params object[] args) where T : UiControl;

        Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl;

        /// <summary>
        /// As CreateAndInitialize, or null where the control's scene resource does not exist.
        /// </summary>
        T TryCreateAndInitialize<T>(params object[] args) where T : UiControl;
    }
}
