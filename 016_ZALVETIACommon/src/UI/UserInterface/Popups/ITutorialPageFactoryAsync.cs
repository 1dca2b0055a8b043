/*
 * Returns a task that yields a page of a chosen UiControl subtype by index.
 */
using System.Threading.Tasks;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    public interface ITutorialPageFactoryAsync
    {
        Task<T> GetPageAsync<T>(int index) where T : UiControl;
    }
}
