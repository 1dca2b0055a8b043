/*
 * Asynchronously builds a board controller from a model of type TModel.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    public interface IDanceBoardBuilder<TModel>
    {
        Task<IDanceBoardController<TModel>> BuildAsync(TModel model);
    }
}
