/*
 * Adapts 424's start conversion to 384's start model. The route provider fills the 384 model
 * through 424's mapping and adds the field. The response provider passes the model straight to
 * 424's response converter, which accepts it because the 384 model derives from 424's.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.StartGame;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers.StartGame
{
    /// <summary>
    /// Slot384's start answer read as 424's into its start model, with the field its free spins' mode provider reads.
    /// </summary>
    public class Slot384StartGameRouteProvider : IProvider<Slot424MaasStartGameResponse, Slot384MaasStartGameModel>
    {
        private readonly Slot424StartGameRouteProvider _startGameRouteProvider;

        public Slot384StartGameRouteProvider(Slot424StartGameRouteProvider startGameRouteProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
        }

        /// <summary>
        /// Creates the 384 model itself instead of calling 424's ConvertObject, so the result has
        /// the GameField property to fill.
        /// </summary>
        public Slot384MaasStartGameModel ConvertObject(Slot424MaasStartGameResponse obj)
        {
            var result = new Slot384MaasStartGameModel();
            Map(obj, result);
            return result;
        }

        public void Map(Slot424MaasStartGameResponse source, Slot384MaasStartGameModel target)
        {
            // 424's fields are mapped first. GameField is then taken from the same answer, so the
            // free spins' mode provider can read it from the start model.
            _startGameRouteProvider.Map(source, target);
            target.GameField = source.GameField;
        }
    }

    /// <summary>Slot384's start model handed on as the common start response, as 424's.</summary>
    public class Slot384StartGameResponseProvider : IProvider<Slot384MaasStartGameModel, StartGameResponse>
    {
        private readonly Slot424StartGameResponseProvider _startGameResponseProvider;

        public Slot384StartGameResponseProvider(Slot424StartGameResponseProvider startGameResponseProvider)
        {
            _startGameResponseProvider = startGameResponseProvider;
        }

        /// <summary>
        /// This is pure delegation: the 384 model is passed as 424's start model, so 424's
        /// converter builds the whole common start response.
        /// </summary>
        public StartGameResponse ConvertObject(Slot384MaasStartGameModel obj)
        {
            return _startGameResponseProvider.ConvertObject(obj);
        }

        public void Map(Slot384MaasStartGameModel source, StartGameResponse target)
        {
            _startGameResponseProvider.Map(source, target);
        }
    }
}
