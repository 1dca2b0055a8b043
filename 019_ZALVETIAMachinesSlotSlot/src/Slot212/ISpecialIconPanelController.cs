/*
 * Declares a generic panel that is shown with a list of TData items, asynchronously set to a
 * current item and highlighted for a win, and hidden.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public interface ISpecialIconPanelController<TData>
    {
        void Show(IList<TData> data);
        Task SetCurrentAsync(TData current);
        Task HighlightWinAsync();
        void Hide();
    }
}
