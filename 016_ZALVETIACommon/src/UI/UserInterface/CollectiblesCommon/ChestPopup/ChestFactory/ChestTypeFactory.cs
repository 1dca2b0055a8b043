/*
 * Turns a chest id into a chest control that has been created and initialized through the
 * collectibles control factory. Ids 24, 29 and 30 all get the control initialized with the int 24.
 * Any other id is passed to the factory as its decimal string.
 */
namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.ChestPopup.ChestFactory
{
    using ZALVETIA.Common.UI.UserInterface.Collectibles;
    using JetBrains.Annotations;
    using System.Threading.Tasks;

    public class ChestTypeFactory : IChestTypeFactory
    {
        private readonly ICollectiblesControlFactory _controlFactory;

        public ChestTypeFactory(ICollectiblesControlFactory uiControlFactory)
        {
            _controlFactory = uiControlFactory;
        }

        /// <summary>
        /// The returned task's result is marked as never null.
        /// </summary>
        [ItemNotNull]
        public async Task<IBaseChest> GetChestById(int chestId)
        {
            // For example, 29 and 30 both give the same control as 24, while 12 calls the factory
            // with "12". The int and string calls are separate factory overloads.
            switch (chestId)
            {
                case 24:
                case 29:
                case 30:
                    return await _controlFactory.CreateAndInitializeAsync<ChestUiControl>(24);
            }

            return await _controlFactory.CreateAndInitializeAsync<ChestUiControl>(chestId.ToString());
        }
    }
}
