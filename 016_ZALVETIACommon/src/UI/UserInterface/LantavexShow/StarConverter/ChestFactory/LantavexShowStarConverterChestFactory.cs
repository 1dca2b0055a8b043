/*
 * Maps a chest type id to a newly created and initialized chest control for the star converter.
 * The constructor receives the control factory, and GetChestById switches on the id and awaits
 * that factory for the matching chest type.
 */
using ZALVETIA.Common.UI.UserInterface.LantavexShow.StarConverter.Chests;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter;
using Slots.Common.Screen;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.LantavexShow.StarConverter.ChestFactory
{
    public class LantavexShowStarConverterChestFactory : IStarConverterChestFactory
    {
        private readonly IUiControlFactory _controlFactory;

        public LantavexShowStarConverterChestFactory(IUiControlFactory uiControlFactory)
        {
            _controlFactory = uiControlFactory;
        }

        /// <summary>
        /// Every call creates a new control, so repeated calls with the same id return different
        /// instances.
        /// </summary>
        public async Task<UiControl> GetChestById(int chestId, bool isBigIcon = false)
        {
            switch (chestId)
            {
                case 3:
                    // The await means the returned control has already been created and
                    // initialized by the factory.
                    return await _controlFactory.CreateAndInitializeAsync<StarConverterSilverChest>();

                case 4:
                    return await _controlFactory.CreateAndInitializeAsync<StarConverterGoldChest>();

                case 5:
                    return await _controlFactory.CreateAndInitializeAsync<StarConverterEmeraldChest>();

                case 7:
                    return await _controlFactory.CreateAndInitializeAsync<StarConverterRubyChest>();

                case 8:
                    return await _controlFactory.CreateAndInitializeAsync<StarConverterMagicalChest>();

                case 22:
                    return await _controlFactory.CreateAndInitializeAsync<StarConverterNickelChest>();

                case 23:
                    return await _controlFactory.CreateAndInitializeAsync<StarConverterGrandChest>();

                case 24:
                    return await _controlFactory.CreateAndInitializeAsync<StarConverterPhoenixChest>();

                // Id 21 and every unlisted id, for example 6 or 0, produce the wooden chest; the
                // tooltip content in this folder falls back to chest3 instead.
                case 21:
                default:
                    return await _controlFactory.CreateAndInitializeAsync<StarConverterWoodenChest>();
            }
        }
    }
}
