/*
 * Asynchronously creates a chest UiControl by id, small unless isBigIcon is true.
 */
using System.Threading.Tasks;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter
{
    public interface IStarConverterChestFactory
    {
        Task<UiControl> GetChestById(int chestId, bool isBigIcon = false);
    }
}
