/*
 * Asynchronously resolves a chest view, as IBaseChest, from an integer chest id.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup.ChestFactory
{
    public interface IChestTypeFactory
    {
        Task<IBaseChest> GetChestById(int chestId);
    }
}
