using System.Threading.Tasks;
using Slots.Common.Screen;

namespace Slots.Common.Machines.Resources
{
    /// <summary>
    /// Builds slot controls from the machine's scene resources their classes name, and initializes them. The
    /// arguments fill the resource name's numbered placeholders in order.
    /// </summary>
    public interface ISlotUiControlFactory
    {
        T CreateAndInitialize<T>(params object[] args) where T : UiControl;

        Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl;
    }
}
